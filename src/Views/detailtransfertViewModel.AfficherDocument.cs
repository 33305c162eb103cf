/*
 * Opens the client document linked to the selected line in its own tab, and stores the data grid
 * passed from the view. Afficherdocument reads MyCurrentItem, chooses the document kind from the
 * prefix of its docnumero text, and uses the matching id field as the primary key. It then builds
 * that kind's view model and view, with a tag and a title made from the id and the number.
 * Getgridprint keeps the grid in the mygrid field.
 */
using System;


using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.ScrollAxis;

using System.Windows;
using System.Windows.Controls;


using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Core;

using DevExpress.Data;
using DevExpress.Data.Filtering;



using FastReport;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory.Database;

using DevExpress.Xpf.Grid;
using System.IO;
using System.Windows.Threading;
using Syncfusion.XlsIO;


using static System.Windows.Forms.DataFormats;
using System.Net.Mail;


using DevExpress.Mvvm;
using DevExpress.Xpf.Core.Native;
using Microsoft.EntityFrameworkCore.Internal;

using System.Windows.Shell;
using System.Windows.Media.Animation;
using DevExpress.Mvvm.POCO;
using System.ComponentModel.Design;
using System.Windows.Controls.Primitives;

using Galvalia.Model;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using System.Reflection.PortableExecutable;
using MahApps.Metro.Controls;

using System.Net.Http;
using System.Windows.Forms;
using DevExpress.Mvvm.ViewModel;
using Microsoft.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using Galvalia;
using TabControl = System.Windows.Controls.TabControl;
using TabItem = System.Windows.Controls.TabItem;

using System.Net.Http.Json;
using Galvalia.ViewModels;
using System.Diagnostics.Metrics;
using System.Runtime.CompilerServices;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;

namespace Galvalia.Views;

public partial class detailtransfertViewModel : ViewModelBase
{



    /// <summary>
    /// Handles three prefixes: "Facture:", "BL:" and "Commande:". Any other docnumero does nothing.
    /// Each branch follows the same steps: build the init info, derive the number, tag and title,
    /// create the view model, link it to this one, then show it in a new tab.
    /// </summary>
    [Command]
    public void Afficherdocument(object obj)
    {
        try
        {
            dynamic mydetail;
            string mytags = "";
            string cnumero = "";
            string mytitre = "";
            long documentid=0;
            // With no selected line there is nothing to open, so the method returns quietly.
            if (MyCurrentItem == null)
            {
                return;
            }

            // A null docnumero makes StartsWith throw. The catch below reports that in a message
            // box.
            string mytag = MyCurrentItem.docnumero; 

            if (mytag.StartsWith("Facture:"))
            {

                 documentid = MyCurrentItem.cfactureid;

               // The parent unit of work is reused, and the id read from the current item is
               // passed as the primary key.
               var  parameter = new ViewModelInitInfo { 
                    UnitOfWorkPolicy = UnitOfWorkPolicy.UseParentUnitOfWork, 
                    PrimaryKey = documentid, 
                    UnitOfWorkFactory = null, 
                    IsSharedTreeRoot = false 
                };

                // Replace removes every occurrence of the prefix, not only the leading one. For
                // example, "Facture:F123" becomes "F123" and gives the title "Facture CLient
                // F123".
                cnumero = mytag.Replace("Facture:", "");
                // The tag pairs the document kind with its id, for example "cfacture 42". It is
                // passed both to the view model and to the tab.
                mytags = string.Format("cfacture {0}", documentid);
                mytitre = string.Format("Facture CLient {0}", cnumero);
                mydetail = cfactureViewModel.Create(null, parameter, mytags);
                // mydetail is dynamic, so ParentViewModel is bound at run time. A missing member
                // would throw here and be caught below.
                mydetail.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cfactureView() { DataContext = mydetail }, mytitre, mytags));

            }
            else if (mytag.StartsWith("BL:"))
            {


                 documentid = MyCurrentItem.cblid;

                var parameter = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.UseParentUnitOfWork,
                    PrimaryKey = documentid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };

                cnumero = mytag.Replace("BL:", "");
                mytags = string.Format("cbl {0}", documentid);
                mytitre = string.Format("BL CLient {0}", cnumero);
                mydetail = cblViewModel.Create(null, parameter, mytags, 0);
                mydetail.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cblView() { DataContext = mydetail }, mytitre, mytags));
            }
            else if (mytag.StartsWith("Commande:"))
            {

                  documentid = MyCurrentItem.ccommandeid;

                var parameter = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.UseParentUnitOfWork,
                    PrimaryKey = documentid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };

                cnumero = mytag.Replace("Commande:", "");
                mytags = string.Format("ccommande {0}", documentid);
                mytitre = string.Format("Commande CLient {0}", cnumero);
                mydetail = ccommandeViewModel.Create(null, parameter, mytags, null);
                mydetail.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new ccommandeView() { DataContext = mydetail }, mytitre, mytags));

            }
        }
        catch (Exception ex)
        {
            // Any exception from creating or showing the document is reported only by its message,
            // and the user stays on the current view.
            System.Windows.MessageBox.Show(ex.Message);
        }
    }


    [Command]
    public void Getgridprint(Object obj)
    {
        try
        {
            if (obj != null)
            {
                // A non-null argument that is not an SfDataGrid sets mygrid to null, because "as"
                // yields null. A null argument leaves the field unchanged.
                mygrid = obj as SfDataGrid;
            }
        }
        catch (Exception)
        {
        }
    }

    void remplir_griddet()

    {

    }

    [Command]
    public void MyClose(Object obj)
    {

    }



}
