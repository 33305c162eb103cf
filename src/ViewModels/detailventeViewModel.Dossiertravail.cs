/*
 * Opens a modal work-file dialog for the selected line of the current document. It first looks for
 * a work-file record tied to that line's detccid. If there is none, the new view model is created
 * with the line id and no primary key. If there is one, it is created with that record's primary
 * key. In both cases the dialog is filled with header data from the order, the client, the
 * selected product and line, and this view model is set as its parent.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data;
using System.Linq;
using System.Transactions;
using System.Windows;

namespace Galvalia.ViewModels;

public partial class detailventeViewModel : ViewModelBase
{
    [Command]
    public void Dossiertravail()
    {
        try
        {
            // Only document type 1 opens a work file; any other type returns without effect.
            if (Mytypeid != 1)
                return;
            // A selected line is required, and nothing happens while ISADD is true.
            if (Selecteddet == null || this.ISADD == true)
                return;
            var iddetcc = (long) Selecteddet.detccid;
            // Only the first match is used; if several records share the line id, the one the
            // query returns first is opened.
            var dossierexistant =
                this.mycontext.dossiertravails.Where(x => x.detccid == iddetcc).FirstOrDefault();
            if (dossierexistant == null)
            {
                // No PrimaryKey is set, so the dialog starts without an existing record and gets
                // the line id as its last argument instead.
                var info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Auto,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The format string has no placeholders, so every new-file dialog uses the same
                // fixed view name.
                string myView = string.Format("dossiertravail");
                var viewModel = dossiertravailViewModel.Create(
                    null,
                    info, myView, iddetcc);
                viewModel.ParentViewModel = this;
                // AsNoTracking reads the order without the context tracking it; the result
                // supplies the number, dates, employee and delivery mode.
                var result = ccommande.GetcommandeInfo(mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == Mydocumentid)).FirstOrDefault();
                var result2 = mycontext.clients.Where(x => x.clientid == Myclientid).FirstOrDefault();
                viewModel.Mynumero = result.ccommandenumero.ToString();
                viewModel.MyProduit = SelectedProduct.produitlibelle;
                // Example: label "X" with description "Y" shows "X Y"; a null or empty description
                // leaves the label alone.
                if (!string.IsNullOrEmpty(Selecteddet.description))
                    viewModel.MyProduit = SelectedProduct.produitlibelle+ " "+ Selecteddet.description;
                 viewModel.Myqte = Myqte;
                viewModel.Mydate = result.ccommandedate;
                viewModel.Myclient = result2.nom;
                viewModel.Myclienttel = result2.tel;
                viewModel.Mydateprevu = result.datelivraison;
                // Employee and delivery mode are optional, and their fields stay unset when they
                // are null.
                if (result.employee != null)
                    viewModel.Myemployee = result.employee.name;
                viewModel.Mydescription = Selecteddet.descriptiontechnique;
                if (result.modelivraison != null)
                    viewModel.Mymoyen = result.modelivraison.libelle;
                var frm = new dossiertravailView()
                {
                    DataContext = viewModel,
                };
                // ShowDialog blocks until the dialog is closed.
                frm.ShowDialog();
            }
            else
            {
                // PrimaryKey points the dialog at the existing record, so 0 is passed in place of
                // the line id.
                var info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Auto,
                    PrimaryKey = dossierexistant.dossiertravailid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // The view name carries the record id, for example "dossiertravail 15", so each
                // existing file gets its own name.
                string myView = string.Format("dossiertravail {0}",dossierexistant.dossiertravailid);
                var viewModel = dossiertravailViewModel.Create(
                    null,
                    info, myView, 0);
                viewModel.ParentViewModel = this;
                var result = ccommande.GetcommandeInfo(mycontext.ccommandes.AsNoTracking().Where(x => x.ccommandeid == Mydocumentid)).FirstOrDefault();
                var result2 = mycontext.clients.Where(x => x.clientid == Myclientid).FirstOrDefault();
                viewModel.Mynumero = result.ccommandenumero.ToString();
                viewModel.MyProduit = SelectedProduct.produitlibelle;
                if (!string.IsNullOrEmpty(Selecteddet.description))
                    viewModel.MyProduit = SelectedProduct.produitlibelle + " " + Selecteddet.description;
                viewModel.Myqte = Myqte;
                viewModel.Mydate = result.ccommandedate;
                viewModel.Myclient = result2.nom;
                viewModel.Myclienttel = result2.tel;
                viewModel.Mydateprevu = result.datelivraison;
                viewModel.Mydescription = Selecteddet.descriptiontechnique;
                if (result.employee != null)
                    viewModel.Myemployee = result.employee.name;
                if (result.modelivraison != null)
                    viewModel.Mymoyen = result.modelivraison.libelle;
                var frm = new dossiertravailView()
                {
                    DataContext = viewModel,
                };
                frm.ShowDialog();

            }
                
        }
        catch (Exception ex)
        {

        }




    }
}
