/*
 * Drives the list screen of bonconvention records: the base collection view model loads and tracks
 * the entities, and this class hooks them to a DevExpress grid and opens an edit dialog for create
 * and edit. Saved view layouts ("masterviews") come from the database through Lookupviews, which
 * creates a default "Standard" layout the first time none exists. The constructor picks the
 * initial layout, loadgrid stores the grid and applies that layout's columns, and after that every
 * change of Myviewid broadcasts a refresh message. Deletion is refused while any creglement still
 * points at the record.
 */
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using MahApps.Metro.Controls;
using Galvalia.Views;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Collection view model keyed by a long id, which queries the unit of work's bonconventions
    /// set and shapes rows through bonconvention.GetInfo.
    /// </summary>
    public class bonconventionCollectionViewModel : CollectionViewModel<bonconvention, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Goes through ViewModelSource so the DevExpress POCO proxy is generated, which is what
        /// turns the [Command] methods into bindable commands.
        /// </summary>
        public static bonconventionCollectionViewModel Create(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new bonconventionCollectionViewModel(unitOfWorkFactory));
        }
        /// <summary>
        /// Stays true until loadgrid runs, so layout changes made during construction do not send
        /// the refresh message.
        /// </summary>
        bool _is_first = true;
        bool refrechcolumns=true;
        protected bonconventionCollectionViewModel(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.bonconventions, query => Galvalia.Model.bonconvention.GetInfo(query))
        {

            Classename = "bonconventionCollectionView"; RaisePropertyChanged(x=>x.Classename); Showfiltre = false;
            // Reading Lookupviews here can also seed the default class and view records. A view
            // flagged isdefault wins, and otherwise the standard view is used. If neither exists,
            // Myviewid stays 0.
            var defaultview = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (defaultview != null)
            {
                Myviewid = defaultview.masterviewid;
            }
            else
            {
                var standardview = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (standardview != null)
                {
                    Myviewid = standardview.masterviewid;
                    RaisePropertyChanged(x => x.Myviewid);
                }
            }
        }

        /// <summary>
        /// After the base class assigns Entities, the grid is pointed at the new collection,
        /// because the grid is held directly rather than bound.
        /// </summary>
        protected override void OnEntitiesAssigned(Func<bonconvention> getSelectedEntityCallback)
        {
            base.OnEntitiesAssigned(getSelectedEntityCallback);

            try
            {
                if (grid_detail != null)
                {
                    grid_detail.ItemsSource = Entities;
                }
            }
            catch (Exception)
            {
            }
        }
        public override void New()
        {
            try
            {
                // Zero for both arguments opens the dialog for a new record. Edit passes the row's
                // marchenumero and clientid instead.
                var surf = new bonconventionView(0, 0);
                try
                {
                    // The dialog is owned by the first MetroWindow found, so it stays centred and
                    // modal over the shell. If none exists, it opens without an owner.
                    var owner = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (owner != null)
                    {
                        surf.Owner = owner;
                    }
                }
                catch (Exception)
                {
                }

                surf.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public override void Edit(bonconvention projectionEntity)
        {
            try
            {
                if (projectionEntity == null) return;

                var surf = new bonconventionView(projectionEntity.marchenumero, projectionEntity.clientid);
                try
                {
                    var owner = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (owner != null)
                    {
                        surf.Owner = owner;
                    }
                }
                catch (Exception)
                {
                }

                surf.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public override void Delete(bonconvention projectionEntity)
        {
            try
            {
                if (projectionEntity == null) return;

                // The check for settlements uses the long-lived mycontext, while the removal below
                // runs in a short-lived context of its own.
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;

                if (mycontext.creglements.Where(x => x.bonconventionid == projectionEntity.bonconventionid).FirstOrDefault() != null)
                {
                    MessageBox.Show("Suppression impossible ,des reglements affectés à ce bonconvention", "Information");
                    return;
                }


                using (Model.departmentContext ctx = new Model.departmentContext())
                {
                    try
                    {
                        // Remove attaches the detached row to the new context as deleted, so
                        // SaveChanges issues the delete by key.
                        ctx.bonconventions.Remove(projectionEntity);
                        ctx.SaveChanges();
                    }
                    catch (Exception x)
                    {
                        DXMessageBox.Show(x.Message);
                    }
                }
                // The base class is told about the deletion and the list is reloaded, so the grid
                // drops the row.
                OnEntityDeleted(projectionEntity.bonconventionid, projectionEntity);
                this.LoadEntities(true);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        public override void Refresh()
        {
            base.Refresh();
            // The view list is reloaded but the current selection is kept. Assigning it again goes
            // through the setter, which, once the grid is loaded, asks the view to rebuild its
            // columns.
            if (refrechcolumns)
            {
                var c = Myviewid;
                _view = mydbinit.GetListMasterview("bonconventionCollectionView", mycontext);
                this.RaisePropertyChanged(x => x.Lookupviews);
                Myviewid = c;
                RaisePropertyChanged(x => x.Myviewid);
            }
        }



        public GridControl grid_detail { get; set; }
        int _Myviewid;
        /// <summary>
        /// Id of the active saved layout. While refrechcolumns is true and loadgrid has already
        /// run, each assignment sends the "Myviewrefrech" string through the default Messenger.
        /// </summary>
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }

            set
            {
                _Myviewid = value;
                RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns)
                {

                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }

        masterview _Selectedview;
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        List<masterview> _view;
        /// <summary>
        /// Queries the database on every read rather than caching. On an empty result where no
        /// masterviewclasse named "bonconventionCollectionView" exists, it inserts that class plus
        /// one public standard view and queries again. Any exception yields null.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("bonconventionCollectionView", mycontext);
                    if (!_view.Any())
                    {
                        // If the class record already exists but has no views, nothing is seeded
                        // and the empty list is returned.
                        var typemasterview = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "bonconventionCollectionView").FirstOrDefault();
                        if (typemasterview == null)
                        {

                            try
                            {
                                using (var ctx = new Model.departmentContext())
                                {
                                    ctx.masterviewclasses.Add(new masterviewclasse() { libelle = "bonconventionCollectionView" ,tablename="bonconvention",titre="Bons de convention",isvisible=true});
                                    ctx.masterviews.Add(new masterview() { classename = "bonconventionCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                    ctx.SaveChanges();
                                }
                            }
                            catch (Exception)
                            {
                            }

                            _view = mydbinit.GetListMasterview("bonconventionCollectionView", mycontext);

                        }
                    }

                    return _view;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }

        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                MyfirstSorting = true;
                if (obj != null && grid_detail == null)
                {

                    grid_detail = (GridControl)obj; Affectcolumns(grid_detail,Myviewid,Classename);

                }

                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Print(string obj)
        {
            try
            {
                switch (obj)
                {

                    case "0":
                        if (SelectedEntity != null)
                        {
                            mycalcul.PrintMybonconvention(this.SelectedEntity);
                        }
                        break;

                    case "1":

                        mycalcul.PrintMybonconventionliste(new ObservableCollection<bonconvention>(((grid_detail.VisibleItems) as ObservableCollection<object>).Select(x => x as bonconvention).ToList()));

                        break;
                    default:
                        break;
                }

            }
            catch (Exception x)
            {
                DXMessageBox.Show(x.Message);
            }
        }

    }
}
