/*
 * Opens two secondary windows from the promotion code view and keeps the view in step with them. A
 * link click on an entity that is not new shows a modal demarquesoldeView window for the current
 * Entity. When that window closes, the row is read again from mycontext and replaces Entity, so
 * changes made in the dialog appear here. The export button binds mygrid2 to
 * LookUpdetcodesoldepromos, turns TableView2's visible columns into exportdata rows and opens a
 * non-modal exportinfo window that is handed the grid.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Threading;
using Galvalia.Properties;
using DevExpress.Xpf.Core;
using System.Windows.Controls.Primitives;
using System.Data;
using DevExpress.Xpf.Editors.Settings;
using System.Net.Mail;
using MimeKit.Text;
using MimeKit;
using MailKit.Net.Smtp;
using Galvalia.Views.Promo;

namespace Galvalia.Views
{
    public partial class codesoldepromoView : UserControl, INotifyPropertyChanged
    {
        private void linkdemarque_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsNew != true)
                {
                    

                    // Only an existing entity reaches this point, and the dialog receives the
                    // current Entity object.
                    demarquesoldeView itemview = new demarquesoldeView(Entity);
                    try
                    {
                        // The first open MetroWindow becomes the owner, so the dialog stays above
                        // it; if none is found or the lookup throws, the dialog is shown without
                        // an owner.
                        MahApps.Metro.Controls.MetroWindow thisApp = (MahApps.Metro.Controls.MetroWindow)Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (thisApp != null)
                        {
                            itemview.Owner = thisApp;
                        }
                    }
                    catch
                    {

                    }
                    // The handler is attached before ShowDialog, which blocks until the window
                    // closes, so the reload runs as the dialog ends.
                    itemview.Closed += Demarquesolde_Closed;
                    itemview.ShowDialog();
                }
            }
            catch(Exception ex)
            {
                
            }
        }
        private void Demarquesolde_Closed(object? sender, EventArgs e)
        {
            try
            {
                if (IsNew != true)
                {
                    // AsNoTracking materialises a fresh object from the database rather than
                    // reusing a tracked instance; if no row matches, Entity stays unchanged.
                    codesoldepromo promorelue = mycontext.codesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Entity.codesoldepromoid).FirstOrDefault();
                    if (promorelue != null)
                    {
                        this.Entity = promorelue;
                    }
                }
            }
            catch
            {

            }
        }
        private void btexport1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mygrid2.ItemsSource = LookUpdetcodesoldepromos;
                exportinfo itemview = new exportinfo("soldepromo1");
                var gridcontrol = mygrid2;
                var visiblecolumn = TableView2.VisibleColumns;
                List<exportdata> visiblecolumnform = new List<exportdata>();
                foreach (GridColumn col in visiblecolumn)
                {
                    // A column with no header is listed under its FieldName, so FieldName "prix"
                    // with a null Header yields libelle "prix".
                    visiblecolumnform.Add(new exportdata()
                    {
                        colonne = col.FieldName,
                        libelle = col.Header == null ? col.FieldName : col.Header.ToString()
                    });
                }
                itemview.gridControl2.ItemsSource = visiblecolumnform;
                var filter = TableView.DataContext;
                // The export window gets the grid control itself, so it reads whatever ItemsSource
                // was assigned above.
                itemview.gridcontrolfinal = gridcontrol;
                itemview.Show();
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }
    }
}
