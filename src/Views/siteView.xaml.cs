/*
 * A user control that lists sites ordered by their ordre field and writes edits to the adresse,
 * description, matf, rc and tel columns straight to the database as each grid cell is validated.
 * The list is read untracked through a lazily created context. Each cell save instead opens its
 * own short-lived context, reloads the row by siteid, writes the one field inside a transaction
 * and, on success, copies the value into the grid's row object. Closing shuts the hosting Window
 * if there is one, otherwise removes the control's tab from the main menu. A bar item opens the
 * current site in an editsiteView.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Data.Common;
using DevExpress.Xpf.Bars;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour siteView.xaml
    /// </summary>
    public partial class siteView : UserControl, INotifyPropertyChanged
    { 
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read creates a
        /// departmentContext.
        /// </summary>
        private departmentContext _context;
        #region Properties
        protected Galvalia.Model.departmentContext mycontext
        {
            // Lazily creates one context per view on first use. It serves only the read queries,
            // while cell saves open their own contexts.
            get { return this._context ?? (this._context = new Galvalia.Model.departmentContext()); }
            set
            {
                this._context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        private List<Galvalia.Model.site> _Listesites;

        /// <summary>
        /// Field initializers run before the constructor body, so the starting value comes from
        /// mydbinit.mysite as it stands when the view is created.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;

        public siteView()
        {
            try {
                InitializeComponent();
                // Setting DataContext first makes bindings in the markup resolve against this
                // view's own properties, which remplir_det then fills.
                this.DataContext = this;
                remplir_det();
                // Checked once, here: the close button is shown only if the control's parent is
                // already a Window when construction reaches this line.
                btclose.Visibility = this.Parent is Window ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reloads every site, untracked and ordered by ordre, through the Listesites setter. If
        /// the query throws, the previous list is kept and nothing is reported.
        /// </summary>
        private void remplir_det()
        {
            try
            {
                this.Listesites = mycontext.sites.AsNoTracking().OrderBy(x => x.ordre).ToList();
            }
            catch (Exception ex)
            {

            }
        }

        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
             
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // As a window child, close the window. Otherwise the view lives in the main menu
                // and its own tab is removed ("siteView" or "siteCollectionView").
                if (this.Parent is Window)
                {
                    (this.Parent as Window)?.Close();
                }
                else
                    ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid(ViewModels.DevAVDbViewModel.DefaultMenu.TabItems.FirstOrDefault(x => x.Content == this)?.ID);
            }
            catch (Exception )
            {

            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
         
        }

        /// <summary>
        /// Assigning the current value returns early, so PropertyChanged fires only on a real
        /// change.
        /// </summary>
        public int Mysiteid
        {
            get => _Mysiteid;
            set
            {
                if (_Mysiteid == value)
                    return;

                _Mysiteid = value;
                RaisePropertyChanged(nameof(Mysiteid));
            }
        }

        public List<Galvalia.Model.site> Listesites
        {
            get
            {
                try
                {
                    // Lazy load on first read. The assignment goes through the setter, so reading
                    // the property can itself raise PropertyChanged. If the query fails, null is
                    // returned and the next read tries again.
                    if (this._Listesites == null)
                    {
                        this.Listesites = mycontext.sites.AsNoTracking().OrderBy(x => x.ordre).ToList();
                    }
                }
                catch (Exception ex)
                {

                }
                return this._Listesites;
            }
            set
            {

                // Compared by reference, so any newly built list notifies even when its contents
                // equal the old one.
                if (this._Listesites != value)
                {
                    this._Listesites = value;


                    this.RaisePropertyChanged(nameof(Listesites));


                }
            }
        }


        #endregion 
        /// <summary>
        /// Raised by the Mysiteid and Listesites setters and by the mycontext setter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // Checks for subscribers first, since invoking the event with none attached would
            // throw a NullReferenceException.
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Saves each edited cell of the adresse, description, matf, rc or tel column to the
        /// database before accepting it, one column per branch. A null value is rejected in every
        /// branch. Any other column falls through with nothing saved and e.IsValid untouched. Each
        /// branch loads the row by siteid in a new context, so the save does not depend on the
        /// untracked objects the grid shows.
        /// </summary>
        private void TableViewdet_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                // error records whether the text is non-empty; only the adresse branch uses it to
                // decide validity.
                bool error = false;
                try
                {
                    // rr is the grid's in-memory site. It is given the new value only after the
                    // commit succeeds, keeping it in step with what was stored.
                    var rr = (site)e.Row;
                    if (e.Column.FieldName == "adresse")
                    {
                        if (e.Value != null)
                        {
                            // adresse is the one column that refuses empty text. For "" error is
                            // false, IsValid becomes false and the method returns before any
                            // database access. For "12 rue" error is true, the length 6 is above
                            // 0, and the save proceeds.
                            error = !string.IsNullOrEmpty(e.Value.ToString());
                            e.IsValid = error && e.Value.ToString().Length > 0;
                            if (!e.IsValid) return;
                            var lb = e.Value.ToString();
                            using (departmentContext ctx = new departmentContext())
                            {
                                try
                                {
                                    // If no row with this siteid exists, nothing is written and
                                    // the cell stays valid.
                                    var result = ctx.sites.Where(x => x.siteid == rr.siteid).FirstOrDefault();
                                    if (result != null)
                                    {
                                        // Setting the entry state to Modified marks every property
                                        // as changed, so SaveChanges issues an update covering all
                                        // columns of the row, including the value just assigned.
                                        ctx.Database.BeginTransaction();
                                        result.adresse = lb;
                                        ctx.sites.Attach(result);
                                        ctx.Entry(result).State = EntityState.Modified;
                                        ctx.SaveChanges();
                                        ctx.Database.CommitTransaction();
                                        rr.adresse = lb;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // A failed save rejects the cell, shows the exception message
                                    // as its error content and rolls the transaction back. rr
                                    // keeps its old value because it is assigned only after the
                                    // commit.
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;
                                    ctx.Database.RollbackTransaction();
                                }
                            }

                        }
                        else
                            e.IsValid = false;
                    }
                    else if (e.Column.FieldName == "description")
                    {
                        if (e.Value != null)
                        {
                            error = !string.IsNullOrEmpty(e.Value.ToString());
                            // Unlike adresse, an empty string is accepted here and stored as "";
                            // only null is rejected.
                            var lb = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var ctx = new departmentContext())
                            {
                                try
                                {
                                    var result = ctx.sites.Where(x => x.siteid == rr.siteid).FirstOrDefault();
                                    if (result != null)
                                    {
                                        ctx.Database.BeginTransaction();
                                        result.description = lb;
                                        ctx.sites.Attach(result);
                                        ctx.Entry(result).State = EntityState.Modified;
                                        ctx.SaveChanges();
                                        ctx.Database.CommitTransaction();
                                        rr.description = lb;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;
                                    ctx.Database.RollbackTransaction();
                                }
                            }

                        }
                        else
                            e.IsValid = false;
                    }
                    else if (e.Column.FieldName == "matf")
                    {
                        if (e.Value != null)
                        {
                            error = !string.IsNullOrEmpty(e.Value.ToString());
                            var lb = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var ctx = new departmentContext())
                            {
                                try
                                {
                                    var result = ctx.sites.Where(x => x.siteid == rr.siteid).FirstOrDefault();
                                    if (result != null)
                                    {
                                        ctx.Database.BeginTransaction();
                                        result.matf = lb;
                                        ctx.sites.Attach(result);
                                        ctx.Entry(result).State = EntityState.Modified;
                                        ctx.SaveChanges();
                                        ctx.Database.CommitTransaction();
                                        rr.matf = lb;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;
                                    ctx.Database.RollbackTransaction();
                                }
                            }

                        }
                        else
                            e.IsValid = false;
                    }
                    else if (e.Column.FieldName == "rc")
                    {
                        if (e.Value != null)
                        {
                            error = !string.IsNullOrEmpty(e.Value.ToString());
                            var lb = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var ctx = new departmentContext())
                            {
                                try
                                {
                                    var result = ctx.sites.Where(x => x.siteid == rr.siteid).FirstOrDefault();
                                    if (result != null)
                                    {
                                        ctx.Database.BeginTransaction();
                                        result.rc = lb;
                                        ctx.sites.Attach(result);
                                        ctx.Entry(result).State = EntityState.Modified;
                                        ctx.SaveChanges();
                                        ctx.Database.CommitTransaction();
                                        rr.rc = lb;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;
                                    ctx.Database.RollbackTransaction();
                                }
                            }

                        }
                        else
                            e.IsValid = false;
                    }
                    else if (e.Column.FieldName == "tel")
                    {
                        if (e.Value != null)
                        {
                            error = !string.IsNullOrEmpty(e.Value.ToString());
                            var lb = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var ctx = new departmentContext())
                            {
                                try
                                {
                                    var result = ctx.sites.Where(x => x.siteid == rr.siteid).FirstOrDefault();
                                    if (result != null)
                                    {
                                        ctx.Database.BeginTransaction();
                                        result.tel = lb;
                                        ctx.sites.Attach(result);
                                        ctx.Entry(result).State = EntityState.Modified;
                                        ctx.SaveChanges();
                                        ctx.Database.CommitTransaction();
                                        rr.tel = lb;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    e.IsValid = false;
                                    e.ErrorContent = ex.Message;
                                    ctx.Database.RollbackTransaction();
                                }
                            }

                        }
                        else
                            e.IsValid = false;
                    }
                }
                catch (Exception ex)
                {

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens an editsiteView for the grid's current row, handing it this view as well. A
        /// current item that is not a site is ignored, and exceptions are swallowed.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {

                if (griddet.CurrentItem != null)
                {
                    var rr = griddet.CurrentItem as Galvalia.Model.site;
                    if (rr != null)
                    {
                        mydbinit.Showwindow(new editsiteView(this,rr));
                    }                   
                }

            }
            catch (Exception ex)
            {

            }
        }
    }
}
