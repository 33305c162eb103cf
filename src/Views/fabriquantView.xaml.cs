/*
 * Maintains the list of manufacturers (fabriquant) shown in a grid bound to Listedets. Each load
 * is a fresh no-tracking query of all rows. Adding, deleting and editing a cell each open their
 * own short-lived context and reload or re-fetch rows by id, because the grid rows are detached.
 * Labels must be non-empty and unique regardless of case. Deletion is refused while any
 * stockbybobines row references the manufacturer. After an add or delete, the list is reloaded so
 * the grid reflects the database.
 */
using Galvalia.Localization;
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Galvalia.Model;
using System.ComponentModel;
using Microsoft.VisualBasic;
using System.Windows.Input;

using DevExpress.Xpf.Editors;
using System.Windows.Threading;
using System.Net.Mail;
using MailKit.Net.Smtp;
using MimeKit;
using Microsoft.EntityFrameworkCore;
using Galvalia.ViewModels;
using System.Collections.Generic;

namespace Galvalia.Views;
public partial class fabriquantView : UserControl, INotifyPropertyChanged
{
    #region Property Changed notification
    public event PropertyChangedEventHandler PropertyChanged;
    private void RaisePropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    #region database
    private departmentContext _context;
    protected departmentContext mycontext
    {
        // Created lazily on first use and reused. Only the list load reads through it; writes use
        // their own contexts.
        get { return _context ?? (_context = new departmentContext()); }
        set
        {
            _context = value;
            RaisePropertyChanged("mycontext");
        }
    }
    #endregion
    public fabriquant Entity { get; set; }
    public fabriquantView()
    {
        try
        {
            InitializeComponent();
            DataContext = this;
            // Loads the manufacturers at construction so the grid is filled as soon as it binds.
            remplir_det();

        }
        catch (Exception)
        {
        }
    }
    private void remplir_det()
    {
        try
        {
            // Each call builds a new list, so the setter always sees a different reference and
            // raises the change notification.
            this.Listedets = mycontext.fabriquants.AsNoTracking().ToList(); 
        }
        catch (Exception ex)
        {
        }
    }
    /// <summary>
    /// Deletes the grid's current manufacturer after a Yes/No confirmation. Nothing is removed
    /// while stock rows still point to it. The list is reloaded afterwards.
    /// </summary>
    private void btdelete_Click(object sender, RoutedEventArgs e)
    {
        try
        {          
            var MyCurrentItem = this.griddet.CurrentItem as fabriquant;            
                if (MyCurrentItem == null)
                    return;                
                MessageBoxResult res = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                if (res == MessageBoxResult.No)
                    return;

                using (var ctx = new departmentContext())
                {
                    // The reference check runs before the removal, so a manufacturer used by stock
                    // is never deleted.
                    if (ctx.stockbybobines.Where(x => x.fabriquantid == MyCurrentItem.fabriquantid).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Suppression impossible,Fabriquant utilisé");
                    return;
                    }
                    // The row is fetched again by id because the grid item comes from a
                    // no-tracking query and cannot be removed directly.
                    var elem = ctx.fabriquants.Where(x => x.fabriquantid == MyCurrentItem.fabriquantid).FirstOrDefault();
                    if (elem != null)
                    {
                    ctx.fabriquants.Remove(elem);
                        ctx.SaveChanges();
                    }
                }
           

            remplir_det();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
        }

    }

    /// <summary>
    /// Adds a manufacturer from the two text boxes. An empty label or a label matching an existing
    /// one regardless of case is refused, and the typed text is kept.
    /// </summary>
    private void btadd_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (string.IsNullOrEmpty(this.txtlibelle.Text))
                {
                    DXMessageBox.Show("Erreur,Libelle non valide");
                    return;
                }
                using (var ctx = new departmentContext())
                {
                    try
                    {
                        // Both sides are lower-cased, so "Acier" and "ACIER" count as the same
                        // label.
                        if (ctx.fabriquants.Where(x => x.libelle.ToLower() == this.txtlibelle.Text.ToLower()).FirstOrDefault() != null)
                        {
                            DXMessageBox.Show("Libelle existe déja");
                            return;
                        }
                        var ajout = ctx.fabriquants.Add(new fabriquant
                        {
                            libelle = this.txtlibelle.Text,
                            description = this.txtdescription.Text,
                        });
                        ctx.SaveChanges();
                        var addedFab = ajout.Entity;
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                    }
                }
                // Reached after a successful save, and also after a save error shown by the inner
                // catch. A duplicate returns earlier and skips the clearing.
                txtlibelle.Text = "";
                txtdescription.Text = "";

                remplir_det();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message, "Error");
            return;
        }
    }

    /// <summary>
    /// When hosted directly in a Window, that window is closed. Otherwise the control's menu entry
    /// is removed by the id "fabriquantView".
    /// </summary>
    private void btn_Cancel_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (this.Parent is Window)
            {
                Window window = this.Parent as Window;
                window?.Close();
            }
            else
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("fabriquantView");
            }
        }
        catch (Exception ex)
        {

        }
    }

    private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
    }
    /// <summary>
    /// Loads the list on first read if it is still null. remplir_det assigns it through the setter.
    /// </summary>
    public List<fabriquant> Listedets
    {
        get
        {
            try
            {
                if (_Listedets == null)
                {
                    remplir_det();
                }
            }
            catch (Exception ex) { }
            return _Listedets;
        }
        set
        {
            // Notifications are raised only when a different list instance is assigned.
            if (_Listedets != value)
            {
                _Listedets = value;

                RaisePropertyChanged("Listedets");
            }
        }
    }
    private List<fabriquant> _Listedets;
    /// <summary>
    /// Saves an edited libelle or description cell straight to the database. Each save uses its own
    /// context and transaction, and the detached grid row is then updated to match.
    /// </summary>
    private void TableViewdet_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
    {
        try
        {
            bool OK = false;

            try
            {
                var rr = (fabriquant)e.Row;

                if ((e.Column.FieldName == "libelle"))
                {
                    if (e.Value != null)
                    {
                        OK = (string.IsNullOrEmpty(e.Value.ToString()) == false);
                        e.IsValid = OK && (e.Value.ToString().Length > 0);
                        // An empty label is rejected before any database access.
                        if (!e.IsValid) return;
                        var reftext = (e.Value).ToString();
                        using (var ctx = new departmentContext())
                        {
                            try
                            {
                                // The row being edited is excluded from the check, so confirming
                                // its current label again is accepted.
                                if (ctx.fabriquants.Where(x => x.libelle.ToLower() == reftext.ToLower() &&x.fabriquantid!=rr.fabriquantid).FirstOrDefault() != null)
                                {
                                    DXMessageBox.Show("Libelle existe déja");
                                    // On a duplicate the cell is marked invalid and handled and
                                    // nothing is saved.
                                    e.IsValid = false;
                                    e.Handled = true;
                                    return;
                                }
                                var elem = ctx.fabriquants.Where(x => x.fabriquantid == rr.fabriquantid).FirstOrDefault();
                                if (elem != null)
                                {
                                    // The transaction starts only after the duplicate check and
                                    // the reload, so a failure before this point has no
                                    // transaction to roll back.
                                    ctx.Database.BeginTransaction();
                                    elem.libelle = reftext;
                                    ctx.fabriquants.Attach(elem);
                                    ctx.Entry(elem).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    ctx.SaveChanges();                                 
                                    ctx.Database.CommitTransaction();
                                    // The grid row is updated only after the commit, so on failure
                                    // it keeps its old value.
                                    rr.libelle = reftext;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Rolls back only if BeginTransaction was reached. The cell is
                                // then marked invalid.
                                if (ctx.Database.CurrentTransaction != null)
                                    ctx.Database.RollbackTransaction();
                                e.IsValid = false;
                                DXMessageBox.Show(ex.Message);
                            }
                        }
                    }
                    else e.IsValid = false;
                }

                // A null description is rejected, but an empty one is accepted and saved as an
                // empty string. No uniqueness check applies here.
                if ((e.Column.FieldName == "description"))
                {
                    if (e.Value != null)
                    {
                        OK = (string.IsNullOrEmpty(e.Value.ToString()) == false);
                        var reftext = (string.IsNullOrEmpty(e.Value.ToString()) == false) ? e.Value.ToString() : "";
                        using (var ctx = new departmentContext())
                        {
                            try
                            {                              
                                var elem = ctx.fabriquants.Where(x => x.fabriquantid == rr.fabriquantid).FirstOrDefault();
                                if (elem != null)
                                {
                                    ctx.Database.BeginTransaction();
                                    elem.description = reftext;
                                    ctx.fabriquants.Attach(elem);
                                    ctx.Entry(elem).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    ctx.SaveChanges();
                                    ctx.Database.CommitTransaction();
                                    rr.description = reftext;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (ctx.Database.CurrentTransaction != null)
                                    ctx.Database.RollbackTransaction();
                                e.IsValid = false;
                                DXMessageBox.Show(ex.Message);
                            }
                        }
                    }
                    else e.IsValid = false;                  
                }


            }
            catch (Exception ex)
            {}
        }
        catch (Exception ex)
        {}
    }  
}
