/*
 * Loads, seeds and saves the step rows of one fichesuiveuse for page 5, type 4. remplir_etapes
 * reads the etapesfabrication rows into MyDetailfabrication and copies each one into a notifying
 * Detailetapesfabrications row in itemdet, which the grid edits. When the sheet has no rows yet,
 * it first inserts rows copied from an earlier sheet or built from configfichesuiveuse. Save,
 * Addrow and Deleterow write through short-lived contexts and then reload through remplir_etapes.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Xml.Linq;

namespace Galvalia.Views
{
    public class controleduvracViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Created on first read of mycontext and reused for the reads in this class, while every
        /// insert or update opens its own departmentContext.
        /// </summary>
        departmentContext _context;
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
        }
        /// <summary>
        /// The sheet being shown: its fichesuiveuseid filters the loads and is stamped on inserted
        /// rows, and in static mode its produitid and nomenclatureid choose the sheet to copy from.
        /// </summary>
        fichesuiveuse Entity;
        /// <summary>
        /// Step label given to rows added by Addrow; seeded rows take theirs from the copied rows
        /// or from the configuration.
        /// </summary>
        String Mytypelibelle = "CONTROLE DU VRAC";
        public controleduvracViewModel()
        {
            try
            {
                this.Entity = fichesuiveuseViewModel.Defaultfichesuiveuse.Entity;
                // Subscribed before remplir_etapes fills itemdet, so every row it adds passes
                // through the handler and is hooked for saving; in the reverse order the first
                // rows would not be hooked.
                itemdet.CollectionChanged += _itemdet_CollectionChanged;
                remplir_etapes();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Grid-facing copies of the loaded entities; each item's id holds the etapesfabricationid
        /// of its source row, which is how edits and deletes are matched back.
        /// </summary>
        ObservableCollection<Detailetapesfabrications> itemdet = new ObservableCollection<Detailetapesfabrications>();
        
        /// <summary>
        /// Keeps each row's PropertyChanged subscription in step with the collection, attaching to
        /// added rows and detaching from removed ones. The constructor hooks it to itemdet, so
        /// cell edits are auto-saved.
        /// </summary>
        private void _itemdet_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        ((Detailetapesfabrications)item).PropertyChanged += new PropertyChangedEventHandler(OnItemPropertyChanged);
                    }
                }

                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                    {
                        ((Detailetapesfabrications)item).PropertyChanged -= new PropertyChangedEventHandler(OnItemPropertyChanged);
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur",ex.Message);
            }

        }

        private Detailetapesfabrications myCurrentItem;
        /// <summary>
        /// Set from the grid's current row; when it is null, both Deleterow and
        /// OnItemPropertyChanged return without doing anything.
        /// </summary>
        public Detailetapesfabrications MyCurrentItem { get { return myCurrentItem; } set { if (myCurrentItem == value) return; myCurrentItem = value; RaisePropertyChanged("MyCurrentItem"); } }

        /// <summary>
        /// Held true while a row is written, so property changes raised during the write do not
        /// start a nested save; both the success path and the failure path clear it.
        /// </summary>
        bool IsLockedPrix;

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (IsLockedPrix) return;  // anti boucle

                if (MyCurrentItem == null) return;

                IsLockedPrix = true;

                // Only the grid's current row is written, whichever row raised the event. If no
                // row or no matching entity is found, the lookup yields null and the exception is
                // shown, and the flag is released.
                var toUpdate = itemdet.Where(item => item.id == MyCurrentItem.id)
                            .FirstOrDefault();

                // The match is made on etapesfabricationid against the row id; Where over the
                // in-memory collection returns the held object itself, so its fields change in
                // MyDetailfabrication too.
                var myEntity = MyDetailfabrication.Where(x => x.etapesfabricationid == toUpdate.id).FirstOrDefault();

                using (var ctxUpdate = new Galvalia.Model.departmentContext())
                {
                    myEntity.consigne = toUpdate.consigne;
                    myEntity.reel = toUpdate.reel;
                    myEntity.visa_operateur = toUpdate.visa_operateur;
                    // The entity came from a no-tracking query, so it is attached to the new
                    // context and marked Modified; this makes SaveChanges write every column, not
                    // only the three copied above.
                    ctxUpdate.etapesfabrications.Attach(myEntity);
                    ctxUpdate.Entry(myEntity).State = EntityState.Modified;
                    ctxUpdate.SaveChanges();
                }

                IsLockedPrix = false;
            }
            catch (Exception ex)
            {
                IsLockedPrix = false;
                DXMessageBox.Show(ex.Message);
            }

        }


        public ObservableCollection<Galvalia.Model.configfichesuiveuse> Lookupconfigfichesuiveuse
        {
            get
            {
                // Each read builds a new collection from a new no-tracking query for page 5, type
                // 4, so repeated reads in remplir_etapes each query again.
                return new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.configfichesuiveuse>(Galvalia.Model.configfichesuiveuse.GetInfo(mycontext.configfichesuiveuses.AsNoTracking().Where(x => x.pageimpression == 5 && x.typeid == 4)));
            }
        }

        public ListCollectionView Listedets { get { return new ListCollectionView(itemdet); } }

        ObservableCollection<Galvalia.Model.etapesfabrication> _Detailfabrication = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.etapesfabrication>();
        /// <summary>
        /// Holds the entities from the last load; OnItemPropertyChanged finds the entity to write
        /// here, and Addrow counts these entities to number a new row.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.etapesfabrication> MyDetailfabrication
        {
            get
            {
                try
                {
                    return _Detailfabrication;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Detailfabrication = value;
                RaisePropertyChanged("Detailfabrication");
            }
        }
        public void remplir_etapes()
        {
            try
            {
                // First load of this sheet's rows, ordered by ordre; if it comes back empty, rows
                // are seeded below and the load is repeated.
                MyDetailfabrication = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.etapesfabrication>(Galvalia.Model.etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 5 && x.typeid == 4)).OrderBy(x => x.ordre));
                if (itemdet != null) itemdet.Clear();
                if (MyDetailfabrication.Any() == false)
                {
                    if (Lookupconfigfichesuiveuse.Any() == false)
                    {
                        // With no configuration for this page, nothing is seeded, even in static
                        // mode, and itemdet stays empty.
                        return;
                    }
                    // In static mode the steps are copied from another sheet; otherwise they are
                    // built from the configuration rows.
                    if (mydbinit.etapefabricationstatique == true)
                    {
                        // Chooses the most recent other sheet by fichesuiveusedate that has the
                        // same produitid and nomenclatureid; if there is none, nothing is inserted
                        // and the grid stays empty.
                        var lastprod = mycontext.fichesuiveuses.Where(x => x.fichesuiveuseid != Entity.fichesuiveuseid && x.produitid == Entity.produitid && x.nomenclatureid == Entity.nomenclatureid).OrderByDescending(x => x.fichesuiveusedate).FirstOrDefault();
                        if (lastprod != null)
                        {
                            var mylist = Galvalia.Model.etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == lastprod.fichesuiveuseid && x.pageimpression == 5 && x.typeid == 4)).OrderBy(x => x.ordre);
                            using (Model.departmentContext _ctx = new Model.departmentContext())
                            {
                                try
                                {
                                    foreach (var ilist in mylist)
                                    {
                                        // Each copy keeps the source text fields, ordre and
                                        // typelibelle, but takes this sheet's id and page 5, type
                                        // 4, so the reload below finds it.
                                        _ctx.etapesfabrications.Add(new Model.etapesfabrication()
                                        {
                                            etapes = ilist.etapes,
                                            consigne = ilist.consigne,
                                            reel = ilist.reel,
                                            visa_operateur = ilist.visa_operateur,
                                            ordre = ilist.ordre,
                                            pageimpression = 5,
                                            typeid = 4,
                                            typelibelle = ilist.typelibelle,
                                            fichesuiveuseid = Entity.fichesuiveuseid
                                        });
                                    }
                                    // The copies are saved in one call; an exception here is
                                    // caught without a message, and the reload then shows whatever
                                    // the database holds.
                                    _ctx.SaveChanges();
                                }
                                catch (Exception ex1)
                                {
                                }
                            }
                            MyDetailfabrication = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.etapesfabrication>(Galvalia.Model.etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 5 && x.typeid == 4)).OrderBy(x => x.ordre));
                        }
                    }
                    else
                    {
                        // One step row is made for each distinct ordre value; for example,
                        // configuration rows with ordre 1, 1, 2 give two rows, ordre 1 and ordre
                        // 2.
                        List<int> myconfiglist = Lookupconfigfichesuiveuse.Select(x => x.ordre).Distinct().ToList();
                        using (Model.departmentContext _ctx = new Model.departmentContext())
                        {
                            try
                            {
                                foreach (var myconf in myconfiglist)
                                {
                                    // Each column takes the paramvalue of the first configuration
                                    // row with the same ordre whose trimmed paramname equals the
                                    // column name, and an empty string when mycalcul.Count of
                                    // those matches is not above zero. For example, ordre 1 with
                                    // only Etapes = A and Reel = B gives etapes A, reel B, and
                                    // empty consigne and visa_operateur.
                                    var myvaleur1 = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Etapes").ToList()) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Etapes").FirstOrDefault().paramvalue : "";
                                    var myvaleur2 = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Consigne").ToList()) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Consigne").FirstOrDefault().paramvalue : "";
                                    var myvaleur3 = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Reel").ToList()) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Reel").FirstOrDefault().paramvalue : "";
                                    var myvaleur4 = mycalcul.Count(Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Visa operateur").ToList()) > 0 ? Lookupconfigfichesuiveuse.Where(x => x.ordre == myconf && x.paramname.Trim() == "Visa operateur").FirstOrDefault().paramvalue : "";
                                    // Every inserted row gets the label of the first configuration
                                    // row, whatever its ordre.
                                    var mylib = Lookupconfigfichesuiveuse.FirstOrDefault().typelibelle;
                                    _ctx.etapesfabrications.Add(new Model.etapesfabrication()
                                    {
                                        etapes = myvaleur1,
                                        consigne = myvaleur2,
                                        reel = myvaleur3,
                                        visa_operateur = myvaleur4,
                                        ordre = myconf,
                                        pageimpression = 5,
                                        typeid = 4,
                                        typelibelle = mylib,
                                        fichesuiveuseid = Entity.fichesuiveuseid
                                    });
                                }

                                // SaveChanges runs once after the loop, and EF Core wraps it in a
                                // transaction, so a failure inserts none of the batch.
                                _ctx.SaveChanges();
                            }
                            catch (Exception ex1)
                            {
                                _ctx.Database.RollbackTransaction();
                            }
                        }
                        // Unlike the other loads, this reload has no OrderBy on ordre.
                        MyDetailfabrication = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.etapesfabrication>(Galvalia.Model.etapesfabrication.GetInfo(mycontext.etapesfabrications.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.pageimpression == 5 && x.typeid == 4)));
                    }
                }
                // itemdet was cleared above, so if the reload is still empty the grid stays
                // empty.
                if (MyDetailfabrication.Any())
                {
                    foreach (var item in MyDetailfabrication)
                    {
                        // Each entity becomes a new notifying row keyed by its
                        // etapesfabricationid; adding the row fires CollectionChanged, which
                        // subscribes it for saving.
                        itemdet.Add(new Detailetapesfabrications() { id = item.etapesfabricationid, etapes = item.etapes, consigne = item.consigne, reel = item.reel, visa_operateur = item.visa_operateur, ordre = item.ordre, pageimpression = item.pageimpression, typeid = item.typeid, typelibelle = item.typelibelle });
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Save()
        {
            try
            {
                using (Model.departmentContext _ctx = new Model.departmentContext())
                {
                    try
                    {
                        // All row updates share one explicit transaction, so a failure rolls back
                        // the rows already written and the rethrow passes the error to the outer
                        // handler.
                        _ctx.Database.BeginTransaction();
                        foreach (var item in itemdet)
                        {
                            // ExecuteSqlRaw turns the {0} to {5} placeholders into parameters. A
                            // null text field is written as an empty string, and an id with no
                            // matching record updates nothing.
                            _ctx.Database.ExecuteSqlRaw("update etapesfabrications set ordre={0}, etapes={1},consigne={2},reel={3},visa_operateur={4} where etapesfabricationid={5}", item.ordre, item.etapes ?? "", item.consigne ?? "", item.reel ?? "", item.visa_operateur ?? "", item.id);
                        }
                        _ctx.Database.CommitTransaction();
                    }
                    catch (Exception ex1)
                    {
                        _ctx.Database.RollbackTransaction();
                        throw;
                    }
                    // The rethrow skips this line, so it runs only after a commit; the reload that
                    // follows rebuilds itemdet from the database.
                    DXMessageBox.Show("Opération Effectuée avec succès");
                    remplir_etapes();
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Addrow()
        {
            try
            {
                // The new row's ordre is one more than the number of loaded rows, so with three
                // rows loaded it gets ordre 4, whatever the existing ordre values are.
                var numrow = MyDetailfabrication.Count();
                numrow = numrow + 1;
                using (Model.departmentContext _ctx = new Model.departmentContext())
                {
                    try
                    {
                        _ctx.etapesfabrications.Add(new Model.etapesfabrication()
                        {
                            ordre = numrow,
                            etapes = "",
                            fichesuiveuseid = Entity.fichesuiveuseid,
                            pageimpression = 5,
                            typeid = 4,
                            typelibelle = Mytypelibelle,
                        });
                        _ctx.SaveChanges();
                    }
                    catch (Exception ex1)
                    {
                        DXMessageBox.Show(ex1.Message);
                    }
                }
                remplir_etapes();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Deleterow()
        {
            try
            {
                if (MyCurrentItem == null) return;

                using (Model.departmentContext _ctx = new Model.departmentContext())
                {
                    try
                    {
                        // The lookup matches both the row id and this sheet's id, so only a row of
                        // this sheet can be removed; if nothing matches, no prompt is shown and
                        // nothing changes.
                        var myrows = _ctx.etapesfabrications.Where(x => x.etapesfabricationid == MyCurrentItem.id && x.fichesuiveuseid == Entity.fichesuiveuseid).FirstOrDefault();
                        if (myrows != null)
                        {
                            // Answering No returns with the database and the grid unchanged.
                            if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                            {
                                return;
                            }
                            _ctx.etapesfabrications.Remove(myrows);
                            _ctx.SaveChanges();
                            remplir_etapes();
                        }
                    }
                    catch (Exception ex1)
                    {
                        DXMessageBox.Show(ex1.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        #region info
        List<string> excludeColumns = new List<string>();

        double Height = double.NaN;
        GridRowSizingOptions gridRowResizingOptions = new GridRowSizingOptions();
        public GridControl griddet { get; set; }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (griddet == null)
                    {
                        griddet = (GridControl)obj;
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #endregion info

        private void AssociatedObject_QueryRowHeight(object sender, Syncfusion.UI.Xaml.Grid.QueryRowHeightEventArgs e)
        {
                   
        }

    }
}
