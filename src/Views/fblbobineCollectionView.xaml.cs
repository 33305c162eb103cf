/*
 * Code-behind for a grid view: the two print buttons hand a fixed code, "1" or "2", to the view
 * model's Print, and the export button opens an exportinfo window with the grid's visible columns
 * and the grid itself.
 */
using DevExpress.Xpf.Editors;
using System;
using MimeKit;
using System.Windows;
using System.Windows.Controls;
using MailKit.Net.Smtp;
using MailKit.Security;
using MailKit;
using System.Net.Mail;
using System.Collections.Generic;
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

using System.Windows.Media.Animation;
using System.Collections;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fblbobineCollectionView.xaml
    /// </summary>
    public partial class fblbobineCollectionView : UserControl
    {
        public fblbobineCollectionView()
        {
            // An exception while loading the XAML is discarded, so construction still succeeds.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If DataContext is null or some other type, the cast gives null and the click
                // does nothing.
                fblbobineCollectionViewModel d = this.DataContext as fblbobineCollectionViewModel;
                if (d == null)
                    return;

                d.Print("1");

            }
            catch (Exception ex)
            {
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
              
                // Same pattern as btprint1_Click; only the code passed to Print differs.
                fblbobineCollectionViewModel d = this.DataContext as fblbobineCollectionViewModel;
                if (d == null)
                    return;

                d.Print("2");
            }
            catch (Exception ex)
            {
            }
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo fr = new exportinfo("listefblbobine");
                var mygrid = this.gridControl;
                // Only columns visible at click time are offered for export.
                IList<GridColumn> cls = TableView.VisibleColumns;
                List<exportdata> vs = new List<exportdata>();
                foreach (var item in cls)
                {
                    vs.Add(new exportdata
                    {
                        colonne = item.FieldName,
                        libelle = item.Header.ToString(),
                    });
                }
                fr.gridControl2.ItemsSource = vs;
                var h = TableView.DataContext;

                // The window gets the live grid, not a copy of its rows.
                fr.gridcontrolfinal = mygrid;

                fr.Show();
            }
            catch (Exception ex)
            {
                // Export errors are shown, while print errors are silently dropped.
                DXMessageBox.Show(ex.Message);
            }

        }



    }
}
