/*
 * Drives part of a client statement window. It opens the document behind the selected grid row in
 * a view that matches the row's type, and switches which total fields are visible based on a mode
 * combo. It spreads each withholding's unassigned amount over the client's invoices, oldest first,
 * and then refills the statement. It also sends the grid's visible columns to an export window.
 * The generic helper spreads a remaining amount over a list of documents in the same way, inside
 * one database transaction.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Galvalia;

/// <summary>
/// Logique d'interaction pour releveclientwindowView.xaml
/// </summary>
public partial class releveclientwindowView : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Takes documents in the order getrestes returns them and gives each one the smaller of its
    /// remaining amount and what is left of dd.diff. It adds one creglementdet per document that
    /// receives a positive share and stops once the amount is used up. dd is dynamic, so its diff
    /// and creglementid members are only resolved at run time.
    /// </summary>
    void affecttodocuments<T>(departmentContext ctx, dynamic dd,Func<List<T>> getrestes, int typeid,string updatetypesql = null)
    {
        dynamic diff=dd.diff;
        var rests = getrestes();
        // The transaction opens before the loop, so the optional SQL statements and the detail
        // rows are committed or rolled back together.
        ctx.Database.BeginTransaction();
        try
        {
            foreach (var d in rests)
            {
                var resteapayer=getresteapayer<T>(d);
                decimal toapply = Math.Min(resteapayer, diff);
                diff -= toapply;
                if (toapply > 0)
                {
                    // The raw SQL runs once for each document that receives an amount, not once
                    // per call.
                    if (!string.IsNullOrEmpty(updatetypesql)) ctx.Database.ExecuteSqlRaw(updatetypesql);
                    ctx.creglementdets.Add(new creglementdet
                    {
                        clientid = Selectedclient.clientid,
                        creglementid = dd.creglementid,
                        documentid = getdocumentid(d),
                        montant = toapply,
                        typeid = typeid
                    });
                }
                // Checked after the add, so a document that takes the last of the amount is still
                // recorded before the loop ends.
                if (diff <= 0) break;


            }           

            // Added rows only reach the database here, before the commit. An exception at this
            // point is caught by the handler below.
            ctx.SaveChanges();
            ctx.Database.CommitTransaction();
        }
        catch (Exception e)
        {
            // Rolls back, then rethrows the original exception, so the caller decides how to
            // report it.
            ctx.Database.RollbackTransaction();
            throw;
        }

    }

    decimal getresteapayer<T>(T doc) => decimal.Zero;
    long getdocumentid<T>(T doc) => 0;

    /// <summary>
    /// Runs from the command binding and from a grid double-click. It opens the document of the
    /// current row in a modal window.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void Edit()
    {
        try
        {
            var d = gridControl0.CurrentItem as Galvalia.Model.detreleveclient;
            if (d is null) return;
            var modedreglement = mycontext.modereglements.Select(x => x.libelle).Distinct().ToList();

            // The row's detid becomes the primary key that each view model uses to load its
            // document.
            var svm = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
            {
                UnitOfWorkPolicy = default(DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy),
                PrimaryKey = d.detid,
                UnitOfWorkFactory = null,
                IsSharedTreeRoot = false
            };
            string id = null;
            Window ret = null;
            string typen = d.typelibelle;



            // The row's type label chooses the view model and view. A label that matches no case
            // opens nothing.
            switch (typen)
            {
                case "Facture":
                    {
                        id = $"cfacture {d.detid}";
                        var cm2 = cfactureViewModel.Create(null, svm, id);
                        cm2.ParentViewModel = this;
                        // The saisiegridrow setting chooses between the window-style view and the
                        // plain view. This choice exists only for Facture and BL.
                        if (mydbinit.saisiegridrow)
                        {
                            ret = createandshowwindow(new cfacturewindowView(cm2) { DataContext = cm2 }, $"Facture Client {d.docid}", id);
                        }
                        else
                        {
                            ret = createandshowwindow(new cfactureView() { DataContext = cm2 }, $"Facture Client {d.docid}", id);
                        }
                        break;

                    }
                case "Ticket":
                    {

                        id = $"cticket {d.detid}";
                        var cm2 = cticketViewModel.Create(null, svm, id);
                        cm2.ParentViewModel = this;
                        ret = createandshowwindow(new cticketwindowView(cm2) { DataContext = cm2 }, $"Ticket Client {d.docid}", id);
                        break;
                    }
               
                case "BL":
                    {
                        id = $"cbl {d.detid}";
                        var cm2 = cblViewModel.Create(null, svm, id, 0);
                        cm2.ParentViewModel = this;
                        if (mydbinit.saisiegridrow)
                        {
                            ret = createandshowwindow(new cblwindowView(cm2) { DataContext = cm2 }, $"BL Client {d.docid}", id);
                        }
                        else
                        {
                            ret = createandshowwindow(new cblView() { DataContext = cm2 }, $"BL Client {d.docid}", id);
                        }
                        break;
                    }
                case "Commande":
                    {
                        id = $"ccommand {d.detid}";
                        var cm2 = ccommandeViewModel.Create(null, svm, id);
                        cm2.ParentViewModel = this;
                        ret = createandshowwindow(new ccommandewindowView(cm2) { DataContext = cm2 }, $"Commande Client {d.docid}", id);

                        break;
                    }

                case "Avoir":
                    {
                        id = $"cavoir {d.detid}";
                        var cm2 = cavoirViewModel.Create(null, svm, id);
                        cm2.ParentViewModel = this;
                        ret = createandshowwindow(new cavoirView() { DataContext = cm2 }, $"Avoir Client {d.docid}", id);
                        break;

                    }
                case "BR":
                    {
                        id = $"cbr {d.detid}";
                        var cm2 = cbrViewModel.Create(null, svm, id);
                        cm2.ParentViewModel = this;
                        ret = createandshowwindow(new cbrView() { DataContext = cm2 }, $"BR Client {d.docid}", id);
                        break;

                    }
                // A payment is read without tracking and shown in its own window. If no payment
                // has this id, the method returns without opening anything.
                case "Reglement":
                    {
                        var reg = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == d.detid).FirstOrDefault();
                        if (reg is null) return;
                        var ww = new creglementwindow(reg);
                         ww.Title=$"Reglement CLient {d.detid}";
                        ww.Closed+=Document_Closed;
                        ww.ShowDialog();
                        break;
                    }
               
                // Both types open the same depense view. Its title is the type label followed by
                // the id.
                case "Retour Argent":
                case "Credit Client":
                    {
                        id = $"depense {d.detid}";
                        var vm25 = depenseViewModel.Create(null, svm, id);
                        vm25.ParentViewModel = this;
                        var ww = new depenseView(vm25) { DataContext = vm25 };
                        ww.Title = typen + " " + d.detid;
                           
                            ww.Closed+= Document_Closed;
                            ww.ShowDialog();
                    }
                    break;

            }
            // Windows made by createandshowwindow have already been closed when ShowDialog
            // returns, so Document_Closed is called directly here. The payment and depense windows
            // subscribe to Closed instead.
            if(ret is not null) Document_Closed(ret, EventArgs.Empty);
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Wraps the given content in a new maximized window, shows it modally, and returns it only
    /// after the user closes it.
    /// </summary>
    private Window createandshowwindow(object content,string title,string  id)
    {
        var w = new Window();
        w.Content = content;
         w.WindowState= WindowState.Maximized ;
         w.Title = title;
            
        
            w.ShowDialog();
            return w;
    }
   
    private void combomode_SelectedIndexChanged(object sender, RoutedEventArgs e)
    {
        try
        {
            var mode = combomode.SelectedIndex;
            // Index 0 shows both groups of fields, 1 shows only invoice and credit-note fields, 2
            // shows only delivery and return fields, and any other index hides both groups. For
            // example, mode 1 gives Visible here (1 <= 1) and Collapsed for visnew.
            var visisted = mode <= 1?  Visibility.Visible: Visibility.Collapsed;
            var visnew = (mode==0 || mode==2 )? Visibility.Visible : Visibility.Collapsed;

            txtfacture.Visibility = visisted;
            txtavoir.Visibility = visisted;
            txtrestefacture.Visibility = visisted;
            txtresteavoir.Visibility = visisted;

            txtbl.Visibility = visnew;
            txtretour.Visibility = visnew;
            txtrestebl.Visibility = visnew;
            txtrestebr.Visibility = visnew;



        }
        catch (Exception ex)
        {

        }
    }

    private void gridControl0_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            Edit();
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Handles only the selected client's withholdings with a positive amount. Each one's
    /// unassigned remainder is spread over open invoices, and the statement is rebuilt afterwards.
    /// </summary>
    private void btaffectretenue_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            foreach (var c in mycontext.cretenues.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid).ToList().Where(x=>x.montant> 0))
            {
                // The remainder is the withholding amount minus the sum of its existing detail
                // rows. GetValueOrDefault turns a null result into zero, and the next check then
                // skips it.
                var diff = ((decimal?)c.montant - (mycontext.detcretenues.AsNoTracking().Where(x => x.cretenueid == c.cretenueid).Sum(x => x.montant))).GetValueOrDefault();
                // Remainders of 0.010 or less are treated as settled, both here and when the loop
                // below stops.
                if (diff > 0.010m)
                {
                    // Each withholding gets its own context and transaction, so a failure on one
                    // leaves the withholdings already committed in place.
                    using (var ctx = new departmentContext())
                    {
                        try
                        {
                            // Keeps invoices whose withholding total, rounded to three decimals,
                            // is still above the amount paid. They are taken by date, then by
                            // number, so the oldest invoices are filled first.
                            var cfs = ctx.cfactures.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid && x.totalrs > 0 && x.netapayer > 0.010m && Math.Round(x.rspaye, 3) < Math.Round(x.totalrs, 3)).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero).ToList();
                            ctx.Database.BeginTransaction();
                            foreach (var c2 in cfs)
                            {
                                // For example, with a remainder of 50: an invoice with totalrs 30
                                // and rspaye 0 takes 30, leaving 20. A next invoice with totalrs
                                // 40 and rspaye 10 takes min(30, 20) = 20, which leaves 0 and ends
                                // the loop.
                                var resteapayersurlafacture = Math.Min(c2.totalrs - c2.rspaye, diff);
                                diff -= resteapayersurlafacture;
                                // The rate, status and payment id come from the withholding, and
                                // the gross amount is the invoice's total including tax.
                                ctx.detcretenues.Add(new detcretenue()
                                {
                                    cretenueid = c.cretenueid,
                                    clientid = Selectedclient.clientid,
                                    montantbrut = c2.totalttc,
                                    tauxrs = c.tauxrs,
                                    montant = resteapayersurlafacture,
                                    cfactureid = c2.cfactureid,
                                    statusreglementid = c.statusreglementid,
                                    creglementid = c.creglementid

                                });
                                if (diff <= 0.010m) break;
                            }
                            ctx.SaveChanges();
                            ctx.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // Rollback and show the error, then continue with the next withholding
                            // so the statement is still refilled.
                            if (ctx.Database.CurrentTransaction != null)
                                ctx.Database.RollbackTransaction();
                            // After the message is shown, the loop moves on to the next
                            // withholding.
                            DXMessageBox.Show(ex.Message);

                        }
                    }
                }
            }
            // Runs once after all withholdings are processed, so the grid shows the new
            // assignments.
            Remplir_releve(Selectedclient);

        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Opens a non-modal export window. It lists the field name and header of each visible column
    /// and passes the grid that holds the rows.
    /// </summary>
    private void btexport_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var fenetreexport = new exportinfo("releveclient");
            var lst = TableView0.VisibleColumns.Select(item2 => new exportdata
            {
                colonne = item2.FieldName,
                libelle = item2.Header.ToString()
            }).ToList();
            fenetreexport.gridControl2.ItemsSource = lst;
            fenetreexport.gridcontrolfinal = gridControl0;
            fenetreexport.Show();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
}
