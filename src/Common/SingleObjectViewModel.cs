/*
 * Provides an abstract base for single-entity view models that adds grid layout loading, a lazily
 * created database context, a document identifier and disposal on close. Affectcolumns reads a
 * stored master view and its visible detail rows through mycontext. From them it sets the search
 * panel, filter row, summaries, sorting and column pinning on a given grid, and fills Columns with
 * one Column per detail row. Docid falls back to the entity display name and is the key MyClose
 * uses to remove the document from DefaultMenu after disposing. Disposal clears the entity and
 * drops the context, but a later read of mycontext builds a new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using Galvalia.ViewModels;
using Galvalia.Model;
using static Galvalia.ViewModels.DevAVDbViewModel;

namespace Galvalia.Common {
    /// <summary>
    /// ViewModel encapsulates logic for displaying information (both interface and behavior) and notifies the View about all changes using events. For more information about ViewModels, see the documentation for the SingleObjectViewModel.
    /// </summary>    
	public abstract class SingleObjectViewModel<TEntity, TPrimaryKey, TUnitOfWork> : SingleObjectViewModelBase<TEntity, TPrimaryKey, TUnitOfWork>, IDisposable
	where TEntity : class where TUnitOfWork : IUnitOfWork {
        /// <summary>
        /// Backing field for mycontext; stays null until the getter first runs or a setter assigns
        /// it.
        /// </summary>
        private departmentContext _context;
        private bool _isarttailleCouleur;
        /// <summary>
        /// Null means Docid has been neither set nor read yet; the getter then fills it from
        /// EntityDisplayName.
        /// </summary>
        private string _docid;


        protected SingleObjectViewModel(IUnitOfWorkFactory<TUnitOfWork> unitOfWorkFactory, 
			Func<TUnitOfWork, IRepository<TEntity, TPrimaryKey>> getRepositoryFunc, 
			Func<TEntity, object> getEntityDisplayNameFunc = null) : base(unitOfWorkFactory, getRepositoryFunc, getEntityDisplayNameFunc) {
		}
        /// <summary>
        /// Created on first read, so a view model that never loads a grid layout never opens a
        /// context; assigning null, as Dispose does, makes the next read create a fresh one.
        /// </summary>
        public departmentContext mycontext {
            get {
                if (_context == null)
                    _context = new departmentContext();
                return _context;
            }
            set {
                _context = value;
                this.RaisePropertyChanged(x => x.mycontext);
            }
        }
        /// <summary>
        /// Virtual, so the POCO view model generated by DevExpress can raise change notifications
        /// for it; Affectcolumns replaces the whole list rather than editing it.
        /// </summary>
        public virtual List<Column> Columns { get; set; }

        //Affecter master view to a grid.
        public void Affectcolumns(GridControl griddata, int viewid, string classename) {
            // The master view is looked up by the Classename property together with viewid, so
            // Classename must be set before the call. Any exception ends the method silently and
            // keeps whatever grid settings were already applied.
            try {
                masterview wrv = mydbinit.GetMasterview(Classename, viewid, mycontext);

                // When GetMasterview returns null, nothing below runs and Columns keeps its
                // previous value.
                if (wrv != null) {
                    #region Affecter les options 
                    griddata.View.ShowSearchPanelMode = wrv.allowfiltermulticolumn ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                    // Maps the stored position code: 0 gives Center, 1 Stretch, 2 Right, and any
                    // other value, for example 3 or -1, gives Left.
                    griddata.View.SearchPanelHorizontalAlignment =

                        ( (wrv.filtermulticolumnposition == 0) ? System.Windows.HorizontalAlignment.Center :
                            (wrv.filtermulticolumnposition == 1 ? System.Windows.HorizontalAlignment.Stretch :
                            (wrv.filtermulticolumnposition == 2 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left)));

                    (griddata.View as TableView).ShowAutoFilterRow = !wrv.hidefilterrow;

                    (griddata.View as TableView).ShowTotalSummary = wrv.showsummary;
                    #endregion

                    // Read once and passed to every column except Boolean ones, which always get
                    // false.
                    bool showcriteria = wrv.showcriteria;

                   
                    // Only the visible rows of this view become columns, sorted by ordree;
                    // AsNoTracking keeps them out of the context's change tracker because they are
                    // only read.
                    var detailviewlist = (mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree)).ToList();
                    List<Column> columns = new List<Column>();

                    #region Columns
                    foreach (var dt in detailviewlist)
                    {
                        // Matching is on the stored .NET type name, and any other name, including
                        // null, falls through to a string column. Decimal and DateTime get a
                        // default format when none is stored, Boolean columns are never totals or
                        // criteria, and DateTime columns are never totals.
                        if (dt.coltype == "System.Int64")
                            columns.Add(new Column(dt.libelle, dt.caption, FieldTypes.Int, dt.displayformat, dt.largeur, dt.minlargeur, dt.maxlargeur, dt.istotal, showcriteria));
                        else if (dt.coltype == "System.Decimal")
                            columns.Add(new Column(dt.libelle, dt.caption, FieldTypes.Decimal, !String.IsNullOrEmpty(dt.displayformat) ? dt.displayformat : "{0:### ### ##0.000}", dt.largeur, dt.minlargeur, dt.maxlargeur, dt.istotal, showcriteria));
                        else if (dt.coltype == "System.Boolean")
                            columns.Add(new Column(dt.libelle, dt.caption, FieldTypes.Bool, dt.displayformat, dt.largeur, dt.minlargeur, dt.maxlargeur, false, false));
                        else if (dt.coltype == "System.DateTime")
                            columns.Add(new Column(dt.libelle, dt.caption, FieldTypes.Date, !String.IsNullOrEmpty(dt.displayformat) ? dt.displayformat : "dd/MM/yyyy", dt.largeur, dt.minlargeur, dt.maxlargeur, false, showcriteria));
                        else
                            columns.Add(new Column(dt.libelle, dt.caption, FieldTypes.String, dt.displayformat, dt.largeur, dt.minlargeur, dt.maxlargeur, dt.istotal, showcriteria));

                    }
                    // Assigned after the loop, so the property changes once, with the finished
                    // list.
                    this.Columns = columns;
                    #endregion

                    //if total activé
                    if (wrv.showsummary)
                    {
                        // The first non-total column carries a row count. For example, with
                        // columns A (no total) and B (total), the footer shows a count under A and
                        // a sum under B.
                        var totalregular = columns.Where(x => x.Istotal == false).FirstOrDefault();
                        if (totalregular != null)
                        {
                            griddata.TotalSummary.Add(new GridSummaryItem() { SummaryType = DevExpress.Data.SummaryItemType.Count, FieldName = totalregular.FieldName, DisplayFormat = "{0}" });
                        }

                        foreach (var total in columns.Where(x => x.Istotal == true))
                        {
                            // Each total column's own display mask formats its sum.
                            griddata.TotalSummary.Add(new GridSummaryItem() { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = total.FieldName, DisplayFormat = total.Mask });
                        }
                    }

                    #region order by
                    if (wrv.allowSorting)
                    {
                        // The existing sort is cleared only when the view allows sorting and has
                        // sort rows; otherwise the grid keeps its current order.
                        var trie = wrv.masterviewtrie;
                        if (trie != null)
                        {
                            griddata.ClearSorting();
                            foreach (var gridt in trie.OrderBy(x => x.ordree))
                            {
                                // Only the exact text Ascending sorts ascending; any other value,
                                // including null, sorts descending.
                                var gridsorting = new GridSortInfo(gridt.libelle, gridt.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                griddata.SortInfo.Add(gridsorting);
                            }
                        }
                    }
                    #endregion

                    // Pins the first grid column to the left edge so it stays visible during
                    // horizontal scrolling.
                    if (griddata.Columns.Count > 0)
                    {
                        griddata.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                    }

                }

            }
            catch
            {
            }
        }
        public string Classename { get; set; }
        /// <summary>
        /// Returns null here; the DevExpress POCO runtime overrides virtual service properties like
        /// this one to supply the service registered for the view.
        /// </summary>
        [Required]
        protected virtual IMessageBoxService MessageBoxService { get { return null; } }

        /// <summary>
        /// PreferParents makes the service lookup try parent view models before this one.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IDocumentManagerService DocumentManagerService { get { return null; } }


        /// <summary>
        /// Plain auto-property: it is not virtual, so setting it raises no change notification.
        /// </summary>
        public bool AfficherPaneltailleCouleur { get; set; }
        
        public bool IsarttailleCouleur {
            get { return _isarttailleCouleur; }
            set {
                _isarttailleCouleur = value;
                this.RaisePropertyChanged(x => x.IsarttailleCouleur);
            }
        }
        /// <summary>
        /// Read by MyClose to identify this document in DefaultMenu. If it was never set, the first
        /// read copies EntityDisplayName, and later reads keep that value even if the display name
        /// changes.
        /// </summary>
        public string Docid {
            get {
                if (_docid == null)
                    _docid = EntityDisplayName;

                return _docid;
            }
            set {
                _docid = value;
                this.RaisePropertyChanged(x => x.Docid);
            }
        }

        #region IDispose implementation
        /// <summary>
        /// Guards Dispose, so repeated calls or a later finalizer run do nothing more.
        /// </summary>
        private bool disposed = false;
        public bool Disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed references are released only on an explicit Dispose, where disposing is true;
        /// from the finalizer only the flag is set, since the referenced objects may already be
        /// finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Free other state (managed objects).
                    this.Entity = null;
                    // The setter also raises a change notification for mycontext.
                    this.mycontext = null;
                }
                disposed = true;
            }
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~SingleObjectViewModel()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }
        #endregion

        #region Services
        /// <summary>
        /// DevExpress generates a bindable command from this method. The view model is disposed
        /// before DefaultMenu.RemoveByid, and Docid still returns its stored value afterwards
        /// because Dispose does not clear it. Exceptions from either call are discarded.
        /// </summary>
        [Command]
        public virtual void MyClose()
        {
            try
            {
                Dispose();
                DefaultMenu.RemoveByid(Docid);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
