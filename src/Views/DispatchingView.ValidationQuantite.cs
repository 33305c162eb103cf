/*
 * Checks each edit to the quantity cell of a dispatching detail grid and accepts only positive
 * decimals. An accepted value is written straight to the detdispatchings table inside its own
 * transaction. The in-memory row is updated only after that commit succeeds, so a rejected or
 * failed save leaves the cell invalid and the row unchanged.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Grid.Printing;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using MimeKit;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory.Database;
using MimeKit.Cryptography;
using Dapper;
using DevExpress.Xpf.Core.ConditionalFormatting;
using System.Windows.Media.Animation;

namespace Galvalia.Views
{
    public partial class dispatchingView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Whatever this handler leaves in e.IsValid decides whether the grid accepts the edit.
        /// </summary>
        private void TableView3_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                if(e.Column.FieldName != "qte")
                    return;  

                bool Numberic = false;

                try
                {
                    detdispatchingsview? row = (detdispatchingsview?)e.Row;

                    if (e.Column.FieldName == "qte")
                    {
                        if (e.Value != null)
                        {
                            decimal x;
                            // For example "abc" fails to parse, and "0" or "-3" parse but fail the
                            // positive check, so each is rejected before any database access.
                            Numberic = decimal.TryParse((e.Value).ToString(), out x);
                            e.IsValid = Numberic && x > 0;

                            if (!e.IsValid)
                                return;

                            decimal qte = System.Convert.ToDecimal(e.Value);

                            using (departmentContext context = new())
                            {
                                try
                                {
                                    context.Database.BeginTransaction();

                                    // The {0}..{2} placeholders are sent as parameters, and the
                                    // row is matched on both the dispatching id and the detail id.
                                    context.Database.ExecuteSqlRaw("update detdispatchings set qte={0} where dispatchingid={1} and  detdispatchingid={2}", qte, row.dispatchingid, row.detdispatchingid);

                                    context.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    // Rejecting the cell here stops the grid from accepting a
                                    // value the database never stored.
                                    e.IsValid = false;
                                    context.Database.RollbackTransaction();
                                    return;
                                }

                                row.qte = qte;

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
    }
}
