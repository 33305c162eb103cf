/*
 * Edits one cashier access level (a userdroit) and its detail rows (userdroitdet), which are keyed
 * by right type (typedroitid). A level arrives through the id constructor or the MyCurrentItem
 * setter, which set SelectedNiveau first and then load Editdroitdets from Lookupdroitdets; New
 * switches to insert mode instead. Reads go through the lazily created mycontext, while each save,
 * fill or copy opens its own departmentContext; all of these except the level save wrap their
 * writes in a transaction. Myniveauid selects the source level for copying detail rows, and most
 * failures are caught and shown in a DXMessageBox.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System;

namespace Galvalia.ViewModels
{
    public class caissedroitViewModel : DevExpress.Mvvm.ViewModelBase
    {
        private departmentContext _context;
        /// <summary>
        /// Created on the first read of mycontext and reused afterwards, so every read query in the
        /// view model goes through one context and its change tracker, while each write below opens
        /// its own departmentContext.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
        }
        /// <summary>
        /// Starts in new-level mode with an empty title suffix, because Username is still empty at
        /// this point.
        /// </summary>
        public caissedroitViewModel()
        {
            try
            {
                New(null);
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        private string Username = "";
        /// <summary>
        /// Loads the level with the given id for editing. When no row matches, FirstOrDefault
        /// yields null and the view model falls back to New, whose title then includes the username
        /// set just before.
        /// </summary>
        public caissedroitViewModel(int myuserdroitid, string _username)
        {
            try
            {
                Username = _username;

                var myniveau = mycontext.userdroits.Where(x => x.userdroitid == myuserdroitid).FirstOrDefault();

                if (myniveau != null)
                {
                    SelectedNiveau = myniveau;

                    ISNEW = false;

                    TileEdit = "Détails Niveau:" + myniveau.libelle+"  Caissier selectionnée :"+ Username;

                    RaisePropertyChanged(nameof(SelectedNiveau));

                    RaisePropertyChanged(nameof(TileEdit));

                 
                        // Must come after SelectedNiveau is assigned, because Lookupdroitdets
                        // filters the detail rows by its userdroitid.
                        Editdroitdets = Lookupdroitdets;

                        RaisePropertyChanged(nameof(Editdroitdets));


                }
                else
                {
                    New(null);
                }

            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each read builds a new collection from all userdroit rows, so raising PropertyChanged
        /// for this name makes bound controls query again.
        /// </summary>
        public ObservableCollection<Galvalia.Model.userdroit> Lookupniveaux
        {
            get
            {
                return new ObservableCollection<userdroit>(mycontext.userdroits);
            }
        }

        public ObservableCollection<userdroitdet> Editdroitdets { get; set; }
        /// <summary>
        /// Returns null when no level is selected. Otherwise it queries the level's detail rows
        /// anew on every read, passes them through userdroitdet.GetInfo and orders them by
        /// typedroitid.
        /// </summary>
        public ObservableCollection<userdroitdet> Lookupdroitdets
        {
            get
            {
 
                if (SelectedNiveau == null)
                    return null;

                return new ObservableCollection<userdroitdet>(userdroitdet.GetInfo(mycontext.userdroitdets.Where(x => x.userdroitid == SelectedNiveau.userdroitid)).OrderBy(x => x.typedroitid));

            }
        }

        /// <summary>
        /// Non-blocked employees are loaded, projected in memory into anonymous objects with
        /// Identity and Name, then wrapped with AsQueryable so the result can be bound as an
        /// IQueryable.
        /// </summary>
        public IQueryable LookupCaissiers
        {
            get
            {
                return mycontext.employees.Where(x => x.bloque == false).AsEnumerable()
                    .Select(b => new { Identity = b.employeeid, Name = b.name })
                    .AsQueryable();
            }
        }
        /// <summary>
        /// These auto-properties raise no notification on their own, so assignments the view must
        /// see are paired with explicit RaisePropertyChanged calls.
        /// </summary>
        public virtual userdroit SelectedNiveau { get; set; }

        public virtual bool ISNEW { get; set; }

        public virtual string TileEdit { get; set; }

        /// <summary>
        /// Replaces SelectedNiveau with a blank userdroit, switches to insert mode for
        /// ExecuteSaveuser and clears both copy filters to 0; Editdroitdets keeps whatever it held.
        /// </summary>
        public void New(object obj)
        {
            try
            {
                SelectedNiveau = new userdroit();

                ISNEW = true;

                RaisePropertyChanged(nameof(ISNEW));
                RaisePropertyChanged(nameof(SelectedNiveau));

                TileEdit = "Nouveau Niveau de caissier     Caissier selectionnée :" + Username;

                RaisePropertyChanged(nameof(TileEdit));


                Myniveauid = 0;
                MyCaissierid = 0;


                RaisePropertyChanged(nameof(Myniveauid));
                RaisePropertyChanged(nameof(MyCaissierid));
            }

            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private userdroit myCurrentItem;
        public userdroit MyCurrentItem
        {
            get
            {
                return this.myCurrentItem;
            }
            set
            {
                // Reassigning the item already held returns here, so no reload or notification
                // happens.
                if (this.myCurrentItem == value)
                    return;
                this.myCurrentItem = value;
                this.RaisePropertyChanged(nameof(MyCurrentItem));

                // Setting null only clears the field; SelectedNiveau and the detail rows stay as
                // they were.
                if (this.myCurrentItem != null)
                {
                    SelectedNiveau = this.myCurrentItem;


                    ISNEW = false;

                    TileEdit = "Détails Niveau:" + this.myCurrentItem.libelle;

                    RaisePropertyChanged(nameof(SelectedNiveau));

                    RaisePropertyChanged(nameof(TileEdit));



                    // Relies on SelectedNiveau being assigned above, in the same order the
                    // constructor uses.
                    Editdroitdets = Lookupdroitdets;

                    RaisePropertyChanged(nameof(Editdroitdets));


                    Myniveauid = 0;
                    MyCaissierid = 0;


                    RaisePropertyChanged(nameof(Myniveauid));
                    RaisePropertyChanged(nameof(MyCaissierid));
                }
            }
        }

        #region "-------------Commande---------"

        /// <summary>
        /// Always returns true, so every command built with it stays enabled.
        /// </summary>
        private bool FuncToEvaluate(object context)
        {

            return true;
        }

        /// <summary>
        /// Each read of a command property creates a new DelegateCommand instance.
        /// </summary>
        public ICommand NewCommand
        {
            get
            {
                return new DelegateCommand<object>(New, this.FuncToEvaluate);
            }
        }

        public ICommand EntetyChangedCommand
        {
            get
            {
                return new DelegateCommand<object>(this.EntetyChanged, this.FuncToEvaluate);
            }
        }
        public void EntetyChanged(object obj)
        {


        }

        public ICommand ResetCommand
        {
            get
            {
                return new DelegateCommand<object>(this.ExecuteReset, this.FuncToEvaluate);
            }
        }

        /// <summary>
        /// Reloads Editdroitdets for the selected level through Lookupdroitdets; with no selected
        /// level it becomes null.
        /// </summary>
        private void ExecuteReset(object obj)
        {
            try
            {
                Editdroitdets = Lookupdroitdets;
                RaisePropertyChanged(nameof(Editdroitdets));
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        public ICommand SavedroitdetCommand
        {
            get
            {
                return new DelegateCommand<object>(this.ExecuteSavedroitdet, this.FuncToEvaluate);
            }
        }

        /// <summary>
        /// Writes every row in Editdroitdets back through a new context inside one transaction.
        /// Each row is attached and marked Modified, so SaveChanges updates all of its columns
        /// whether or not it changed. If Editdroitdets is null or any update fails, the transaction
        /// is rolled back and the message is shown.
        /// </summary>
        private void ExecuteSavedroitdet(object obj)
        {
            try
            {

                using (var context = new departmentContext())
                {

                    try
                    {
                        context.Database.BeginTransaction();


                        foreach (userdroitdet item in Editdroitdets)
                        {
                            context.userdroitdets.Attach(item);

                            context.Entry(item).State = EntityState.Modified;
                        }

                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void ExecuteSaveuser(object o)
        {
            try
            {

                // In insert mode only libelle is copied into a new userdroit, so SelectedNiveau
                // itself never receives the generated id. In edit mode SelectedNiveau is attached
                // and marked Modified, which updates all of its columns.
                if (ISNEW)
                {




                    using (var context = new departmentContext())
                    {

                        context.userdroits.Add(new userdroit { libelle = SelectedNiveau.libelle });

                        context.SaveChanges();
                    }
                }

                else
                {
                    using (var context = new departmentContext())
                    {
                        context.userdroits.Attach(SelectedNiveau);

                        context.Entry(SelectedNiveau).State = EntityState.Modified;

                        context.SaveChanges();
                    }
                }

                // Tells bindings to re-query the level list before the saved level is picked from
                // it below.
                RaisePropertyChanged(nameof(Lookupniveaux));


                // After an insert, selects the level with the highest id, taken as the row just
                // added; otherwise keeps the saved level. Going through the MyCurrentItem setter
                // reloads SelectedNiveau and its detail rows.
                MyCurrentItem = ISNEW
                    ? Lookupniveaux.OrderByDescending(x => x.userdroitid).FirstOrDefault()
                    : Lookupniveaux.FirstOrDefault(x => x.userdroitid == SelectedNiveau.userdroitid);

                RaisePropertyChanged(nameof(MyCurrentItem));

                if (ISNEW)
                {
                    Miseajour(null);

                    Editdroitdets = Lookupdroitdets;

                    RaisePropertyChanged(nameof(Editdroitdets));
                }

                // Leaves the view model in edit mode on the level picked above.
                ISNEW = false;

                RaisePropertyChanged(nameof(ISNEW));





            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// Enables Save and Miseajour only while a level is selected.
        /// </summary>
        private bool SaveuserCanExecute(object o)
        {
            if (SelectedNiveau == null)
                return false;
            return true;
        }


        public ICommand SaveCommand
        {
            get
            {

                return new DelegateCommand<object>(this.ExecuteSaveuser, this.SaveuserCanExecute);

            }


        }

        public ICommand MiseajourCommand
        {
            get
            {

                return new DelegateCommand<object>(this.Miseajour, this.SaveuserCanExecute);

            }


        }

        /// <summary>
        /// Adds a default row (bloque and badge false) for each typedroit the selected level has no
        /// row for yet, leaving existing rows untouched, so a second run adds nothing. For example,
        /// with types 1, 2 and 3 and a level holding only type 2, rows for types 1 and 3 are
        /// inserted.
        /// </summary>
        public void Miseajour(object obj)
        {
            try
            {
                if (SelectedNiveau == null)
                    return;


                // Both queries are deferred: the type list is read while looping, and each
                // Where/FirstOrDefault on sezlistdroit queries the database again for that type.
                var sezlistdroit = mycontext.userdroitdets.Where(x => x.userdroitid == SelectedNiveau.userdroitid);

                var sezlsttype = mycontext.typedroits.OrderBy(x => x.typedroitid);

                using (var context = new departmentContext())
                {

                    try
                    {

                        context.Database.BeginTransaction();
                        foreach (typedroit item in sezlsttype)
                        {
                            var sezgetled = sezlistdroit.Where(x => x.typedroitid == item.typedroitid).FirstOrDefault();

                            if (sezlistdroit.Where(x => x.typedroitid == item.typedroitid).FirstOrDefault() == null)
                            {
                                context.userdroitdets.Add(new userdroitdet()
                                {
                                    userdroitid = SelectedNiveau.userdroitid,
                                    typedroitid = item.typedroitid,
                                    bloque = false,
                                    badge = false
                                });
                            }
                        }

                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Rethrown after the rollback so that the outer catch shows the message
                        // and the Editdroitdets reload below is skipped.
                        context.Database.RollbackTransaction();
                        throw;
                    }
                }


                Editdroitdets = Lookupdroitdets;

                RaisePropertyChanged(nameof(Editdroitdets));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        public ICommand accordertousCommand
        {
            get
            {
                return new DelegateCommand<SfDataGrid>(this.accorderdroit, this.FuncToEvaluate);
            }
        }

        /// <summary>
        /// Sets the actif property of every record in the grid's view to true through the view's
        /// property access provider, then refreshes the view so the grid shows the new values.
        /// Nothing is written to the database here. A null grid parameter throws and ends in the
        /// message box.
        /// </summary>
        public void accorderdroit(SfDataGrid mygrid)
        {
            try
            {

                foreach (RecordEntry item in mygrid.View.Records)
                {

                    var s = mygrid.View.GetPropertyAccessProvider().SetValue(item.Data, "actif", true);
                }
                mygrid.View.Refresh();
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }

        public ICommand desaccordertousCommand
        {
            get
            {
                return new DelegateCommand<SfDataGrid>(this.desaccorderdroit, this.FuncToEvaluate);
            }
        }

        /// <summary>
        /// Same walk as accorderdroit, but sets actif to false on each record.
        /// </summary>
        public void desaccorderdroit(SfDataGrid mygrid)
        {
            try
            {

                foreach (RecordEntry item in mygrid.View.Records)
                {

                    var s = mygrid.View.GetPropertyAccessProvider().SetValue(item.Data, "actif", false);
                }
                mygrid.View.Refresh();
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }


        public ICommand CopydroitCommand
        {

            get
            {
                return new DelegateCommand<SfDataGrid>(this.Copydroit, this.FuncToEvaluate);
            }

        }

        /// <summary>
        /// Set to true by Copydroit and to false by AnnulerCopie, each time followed by a change
        /// notification.
        /// </summary>
        public bool ISOPEN { get; set; }
        private void Copydroit(object obj)
        {
            try
            {


                ISOPEN = true;

                RaisePropertyChanged(nameof(ISOPEN));
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }


        public ICommand AnnulerCopieCommand
        {

            get
            {
                return new DelegateCommand<SfDataGrid>(this.AnnulerCopie, this.FuncToEvaluate);
            }

        }

        private void AnnulerCopie(object obj)
        {
            try
            {

                ISOPEN = false;

                RaisePropertyChanged(nameof(ISOPEN));
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


        }


        public ICommand ResetFilterCommand
        {

            get
            {
                return new DelegateCommand<SfDataGrid>(this.ResetFilter, this.FuncToEvaluate);
            }

        }

        /// <summary>
        /// Clears both ids to 0; ValiderCopie does nothing while Myniveauid is 0.
        /// </summary>
        private void ResetFilter(object obj)
        {
            try
            {

                Myniveauid = 0;
                MyCaissierid = 0;


                RaisePropertyChanged(nameof(Myniveauid));
                RaisePropertyChanged(nameof(MyCaissierid));

            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Id of the level whose rows ValiderCopie copies; 0 means none has been chosen. Both ids
        /// are plain auto-properties, so the code that sets them raises the notification itself.
        /// </summary>
        public int Myniveauid { get; set; }
        public int MyCaissierid { get; set; }

        public ICommand ValiderCopieCommand
        {

            get
            {
                return new DelegateCommand<SfDataGrid>(this.ValiderCopie, this.FuncToEvaluate);
            }

        }

        /// <summary>
        /// Replaces all detail rows of the selected level with copies of the rows of level
        /// Myniveauid. When Myniveauid is 0, nothing happens.
        /// </summary>
        private void ValiderCopie(object obj)
        {
            try
            {
                if (SelectedNiveau == null)
                    return;


                var listnewdroit = new ObservableCollection<userdroitdet>();


                if (Myniveauid != 0)
                {
                    var niveaudetailsdroit = new ObservableCollection<userdroitdet>(mycontext.userdroitdets.Where(x => x.userdroitid == Myniveauid));
                }
                else
                {

                    return;
                }

                // Deferred query on mycontext for the source rows. It runs when the loop below
                // enumerates it, after the target rows have been deleted.
                var sezdetailsdroit = mycontext.userdroitdets.Where(x => x.userdroitid == Myniveauid);

                using (var context = new departmentContext())
                {


                    try
                    {

                        context.Database.BeginTransaction();

                        // Target rows are read through mycontext and removed through the
                        // transaction's context. The SaveChanges right after runs the deletes
                        // inside the open transaction, so a failure while inserting rolls them
                        // back as well.
                        var a = mycontext.userdroitdets.Where(x => x.userdroitid == SelectedNiveau.userdroitid);

                        if (a != null)
                        {
                            context.userdroitdets.RemoveRange(a);
                            context.SaveChanges();
                        }

                        // Example: selected level 5 has rows for types 1 and 2, and Myniveauid 3
                        // has rows for types 2 and 4. After the commit, level 5 holds rows for
                        // types 2 and 4 carrying level 3's bloque and badge values.
                        foreach (var item in sezdetailsdroit)
                        {
                            context.userdroitdets.Add(new userdroitdet
                            {
                                userdroitid = SelectedNiveau.userdroitid,
                                typedroitid = item.typedroitid,
                                bloque = item.bloque,
                                badge = item.badge,

                            });

                        }

                        context.SaveChanges();
                        context.Database.CommitTransaction();


                        // Reloaded only after the commit succeeds; after a rollback the grid keeps
                        // its previous rows.
                        Editdroitdets = Lookupdroitdets;
                        RaisePropertyChanged(nameof(Editdroitdets));
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        #endregion
    }
    }
