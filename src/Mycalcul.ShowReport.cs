/*
 * Builds FastReport reports from a stored masterreport template and one MyMasterObjectSource row,
 * then previews, prints or prepares them. Each entry point follows the same path. It copies the
 * company's SMTP settings into FastReport's global Config, registers the single row as the data
 * source "MasterreportDB", and loads the template text. It can attach the company background image
 * as a stretched watermark on Page1. It also fills per-report email recipient and subject. The
 * templates come either from the caller or from a database lookup by libelle, and merged output
 * accumulates in the static MergedReport across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Core;
using FastReport;
using FastReport.Export.Pdf;
using FastReport.Utils;
using Galvalia.Model;
using Galvalia.Views.MasterReport;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace Galvalia;
public static partial class mycalcul
{
    /// <summary>
    /// Static event, so any listener hears changes for the whole class rather than for one
    /// instance.
    /// </summary>
    public static event PropertyChangedEventHandler PropertyChanged;

   
    /// <summary>
    /// Raises PropertyChanged with a null sender, because there is no instance to pass, and the
    /// field name as the property name.
    /// </summary>
    static void RaisePropertyChanged(string fieldName)
    {
        if (PropertyChanged == null)
            return;
        PropertyChanged.Invoke(null, new PropertyChangedEventArgs(fieldName));
    }


    /// <summary>
    /// Returns a configured but unprepared and unshown Report, or null when the template is null or
    /// any step throws. A caller cannot tell a missing template from a failure.
    /// </summary>
    public static FastReport.Report PreviewReport(MyMasterObjectSource myobj, Galvalia.Model.masterreport mymasterredport)
    {
        try
        {
            if (mymasterredport == null)
            {
                return null;
            }
            var MyReport1 = new FastReport.Report();
            // Config.EmailSettings is FastReport's global configuration, so these values affect
            // every report's email export. When the company address is empty they are left as they
            // were.
            if (!string.IsNullOrEmpty(mydbinit.mysociete.emailadresse))
            {
                Config.EmailSettings.Address = mydbinit.mysociete.emailadresse;
                Config.EmailSettings.Name = mydbinit.mysociete.emailname;
                Config.EmailSettings.Host = mydbinit.mysociete.emailhost;
                Config.EmailSettings.Port = (int)mydbinit.mysociete.emailport;
                Config.EmailSettings.UserName = mydbinit.mysociete.emailusername;
                Config.EmailSettings.Password = mydbinit.mysociete.emailpassword;
                Config.EmailSettings.EnableSSL = true;
            }

            // The report sees exactly one data row, myobj. The template binds to it by the name
            // "MasterreportDB", so that name must match the one used inside the template text.
            var listsource = new List<MyMasterObjectSource>();
            listsource.Add(myobj);
            MyReport1.RegisterData(listsource, "MasterreportDB");
            // texteformat holds the whole report definition as a string, which replaces the empty
            // report's pages and bands.
            MyReport1.LoadFromString(mymasterredport.texteformat);

            // The watermark is only considered when the template's arriereplan flag is set.
            // modeprint then decides: 0 always applies it, 2 asks the user first, and any other
            // value such as 1 prints without it.
            if (mymasterredport.arriereplan)
            {
                if (mydbinit.modeprint == 0)
                {
                    // The as-cast yields null if the template has no ReportPage named Page1.
                    // Setting Watermark on it then throws, and the outer catch makes this method
                    // return null.
                    var page = MyReport1.FindObject("Page1") as FastReport.ReportPage;
                    var watermark = new FastReport.Watermark();
                    watermark.Enabled = true;
                    var image = mydbinit.mysociete.imageback;
                    try
                    {
                        // If imageback is null or not a valid image, the inner catch leaves the
                        // watermark enabled but without an image. GDI+ needs the stream to stay
                        // open for the lifetime of the Image, so ms must not be disposed while the
                        // report still uses it.
                        var ms = new MemoryStream(image);
                        watermark.Image = System.Drawing.Image.FromStream(ms);
                    }
                    catch (Exception ex)
                    {

                    }
                    // Stretch scales the background image to fill the whole page.
                    watermark.ImageSize = WatermarkImageSize.Stretch;
                    page.Watermark = watermark;
                }
                else if (mydbinit.modeprint == 2)
                {
                    // Modal yes/no prompt asking whether to print with the header. Only a Yes adds
                    // the same stretched background as mode 0.
                    MessageBoxResult messageboxresult = DXMessageBox.Show("Information", "Voulez Vous Imprimer Avec Entete? ", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (messageboxresult == MessageBoxResult.Yes)
                    {
                        var page = MyReport1.FindObject("Page1") as FastReport.ReportPage;
                        var watermark = new FastReport.Watermark();
                        watermark.Enabled = true;
                        var image = mydbinit.mysociete.imageback;
                        try
                        {
                            var ms = new MemoryStream(image);
                            watermark.Image = System.Drawing.Image.FromStream(ms);
                        }
                        catch (Exception ex)
                        {

                        }
                        watermark.ImageSize = WatermarkImageSize.Stretch;
                        page.Watermark = watermark;
                    }
                }
            }
            // A single recipient is preset only when the row carries one, so empty values leave
            // FastReport's defaults in place.
            if (!string.IsNullOrEmpty(myobj.paramsemail))
            {
                MyReport1.EmailSettings.Recipients = new string[] { myobj.paramsemail };
            }

            if (!string.IsNullOrEmpty(myobj.paramsemailsubject))
            {
                MyReport1.EmailSettings.Subject = myobj.paramsemailsubject;
            }
            return MyReport1;
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Either prints silently or shows a modal preview, depending on isdirect. Errors are reported
    /// to the user in a message box instead of being thrown.
    /// </summary>
    public static void ShowReportDirect(MyMasterObjectSource myobj, Galvalia.Model.masterreport mymasterredport, bool isdirect,int nbrcopy=1,string printname="")
    {
        try
        {
            if (mymasterredport == null)
            {
                return;
            }
            var MyReport1 = new FastReport.Report();
            if (!string.IsNullOrEmpty(mydbinit.mysociete.emailadresse))
            {
                Config.EmailSettings.Address = mydbinit.mysociete.emailadresse;
                Config.EmailSettings.Name = mydbinit.mysociete.emailname;
                Config.EmailSettings.Host = mydbinit.mysociete.emailhost;
                Config.EmailSettings.Port = (int)mydbinit.mysociete.emailport;
                Config.EmailSettings.UserName = mydbinit.mysociete.emailusername;
                Config.EmailSettings.Password = mydbinit.mysociete.emailpassword;
                Config.EmailSettings.EnableSSL = true;
            }

            var listsource = new List<MyMasterObjectSource>();
            listsource.Add(myobj);
            MyReport1.RegisterData(listsource, "MasterreportDB");
            MyReport1.LoadFromString(mymasterredport.texteformat);

            if (mymasterredport.arriereplan)
            {
                if (mydbinit.modeprint == 0)
                {
                    var page = MyReport1.FindObject("Page1") as FastReport.ReportPage;
                    var watermark = new FastReport.Watermark();
                    watermark.Enabled = true;
                    var image = mydbinit.mysociete.imageback;
                    try
                    {
                        var ms = new MemoryStream(image);
                        watermark.Image = System.Drawing.Image.FromStream(ms);
                    }
                    catch (Exception ex)
                    {

                    }
                    watermark.ImageSize = WatermarkImageSize.Stretch;
                    page.Watermark = watermark;
                }
                else if (mydbinit.modeprint == 2)
                {
                    MessageBoxResult messageboxresult = DXMessageBox.Show("Information", "Voulez Vous Imprimer Avec Entete? ", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (messageboxresult == MessageBoxResult.Yes)
                    {
                        var page = MyReport1.FindObject("Page1") as FastReport.ReportPage;
                        var watermark = new FastReport.Watermark();
                        watermark.Enabled = true;
                        var image = mydbinit.mysociete.imageback;
                        try
                        {
                            var ms = new MemoryStream(image);
                            watermark.Image = System.Drawing.Image.FromStream(ms);
                        }
                        catch (Exception ex)
                        {

                        }
                        watermark.ImageSize = WatermarkImageSize.Stretch;
                        page.Watermark = watermark;
                    }
                }
            }
            if (!string.IsNullOrEmpty(myobj.paramsemail))
            {
                MyReport1.EmailSettings.Recipients = new string[] { myobj.paramsemail };
            }

            if (!string.IsNullOrEmpty(myobj.paramsemailsubject))
            {
                MyReport1.EmailSettings.Subject = myobj.paramsemailsubject;
            }
            // This PrinterSettings instance only receives a printer name. The report itself is
            // routed through MyReport1.PrintSettings below.
            PrinterSettings printerSettings = new PrinterSettings();
            var mypreview = new CustomPreview();
            // Pointing Preview at the CustomPreview's control makes Show render into that form
            // rather than into a separate window.
            MyReport1.Preview = mypreview.previewcontrol;
            if (isdirect)
            {
                // An empty printname falls back to the configured ticket printer. For example,
                // printname "" and nbrcopy 2 print two copies on mydbinit.TicketPrinter with no
                // dialog.
                if (string.IsNullOrEmpty(printname))
                {
                    printerSettings.PrinterName = mydbinit.TicketPrinter;
                    MyReport1.PrintSettings.Printer = mydbinit.TicketPrinter;
                }
                else
                {
                    printerSettings.PrinterName = printname;
                    MyReport1.PrintSettings.Printer = printname;
                }
                // Disabling the dialog is what makes the print direct, without printer selection
                // by the user.
                MyReport1.PrintSettings.ShowDialog = false;
                MyReport1.PrintSettings.Copies = nbrcopy;
                // ShowProgress is a global setting, so it stays off for later reports until
                // something sets it back. The libelle-based ShowReport overloads set it to true.
                Config.ReportSettings.ShowProgress = false;
                // Prepare builds the pages from the template and data before Print sends them to
                // the printer.
                MyReport1.Prepare();
                MyReport1.Print();
            }
            else
            {
                // Show fills the embedded preview control. ShowDialog then blocks until the user
                // closes the preview form.
                MyReport1.Show();
                mypreview.ShowDialog();
            }
           
         
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Shows the report inside a CustomPreview form. The form is built before the null check, so
    /// even a missing template pays that cost.
    /// </summary>
    public static void ShowReport(MyMasterObjectSource myobj, Galvalia.Model.masterreport mymasterredport)
    {
        try
        {
            var listsource = new List<MyMasterObjectSource>();
            listsource.Add(myobj);
            var myfr = new CustomPreview();
            var MyReport1 = new FastReport.Report();
            MyReport1.Preview = myfr.previewcontrol;
            if (mymasterredport == null)
            {
                return;
            }

            // Same global SMTP setup as in PreviewReport. It runs only after the template is known
            // to be non-null.
            if (!string.IsNullOrEmpty(mydbinit.mysociete.emailadresse))
            {
                Config.EmailSettings.Address = mydbinit.mysociete.emailadresse;
                Config.EmailSettings.Name = mydbinit.mysociete.emailname;
                Config.EmailSettings.Host = mydbinit.mysociete.emailhost;
                Config.EmailSettings.Port = (int)mydbinit.mysociete.emailport;
                Config.EmailSettings.UserName = mydbinit.mysociete.emailusername;
                Config.EmailSettings.Password = mydbinit.mysociete.emailpassword;
                Config.EmailSettings.EnableSSL = true;
            }

            MyReport1.RegisterData(listsource, "MasterreportDB");
            MyReport1.LoadFromString(mymasterredport.texteformat);

            if (mymasterredport.arriereplan)
            {
                if (mydbinit.modeprint == 0)
                {
                    var page = MyReport1.FindObject("Page1") as FastReport.ReportPage;
                    var watermark = new FastReport.Watermark();
                    watermark.Enabled = true;
                    var image = mydbinit.mysociete.imageback;
                    try
                    {
                        var ms = new MemoryStream(image);
                        watermark.Image = System.Drawing.Image.FromStream(ms);
                    }
                    catch (Exception ex)
                    {

                    }
                    watermark.ImageSize = WatermarkImageSize.Stretch;
                    page.Watermark = watermark;
                }
                else if (mydbinit.modeprint == 2)
                {
                    MessageBoxResult messageboxresult = DXMessageBox.Show("Information", "Voulez Vous Imprimer Avec Entete? ", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (messageboxresult == MessageBoxResult.Yes)
                    {
                        var page = MyReport1.FindObject("Page1") as FastReport.ReportPage;
                        var watermark = new FastReport.Watermark();
                        watermark.Enabled = true;
                        var image = mydbinit.mysociete.imageback;
                        try
                        {
                            var ms = new MemoryStream(image);
                            watermark.Image = System.Drawing.Image.FromStream(ms);
                        }
                        catch (Exception ex)
                        {

                        }
                        watermark.ImageSize = WatermarkImageSize.Stretch;
                        page.Watermark = watermark;
                    }
                }
            }
            if (!string.IsNullOrEmpty(myobj.paramsemail))
            {
                MyReport1.EmailSettings.Recipients = new string[] { myobj.paramsemail };
            }

            if (!string.IsNullOrEmpty(myobj.paramsemailsubject))
            {
                MyReport1.EmailSettings.Subject = myobj.paramsemailsubject;
            }
            // The report renders into myfr's control, and the modal form keeps this call blocked
            // until it is closed.
            MyReport1.Show();
            myfr.ShowDialog();
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
    }

    /// <summary>
    /// Looks the template up by libelle and either appends pages to MergedReport or shows a
    /// standalone preview. A bool third argument binds to this overload rather than the next one,
    /// because bool matches ismultiple exactly while the other overload would need to box it into
    /// the params array.
    /// </summary>
    public static void ShowReport(MyMasterObjectSource myobj, string mylibelle, bool ismultiple = false,params object[] myprintdevice)
    {
        try
        {
          
            // Turns the global progress display back on, since ShowReportDirect can leave it
            // switched off.
            FastReport.Utils.Config.ReportSettings.ShowProgress = true;
            FastReport.Report reportxtra = new FastReport.Report();
            if (!string.IsNullOrEmpty(mydbinit.mysociete.emailadresse))
            {
                Config.EmailSettings.Address = mydbinit.mysociete.emailadresse;
                Config.EmailSettings.Name = mydbinit.mysociete.emailname;
                Config.EmailSettings.Host = mydbinit.mysociete.emailhost;
                Config.EmailSettings.Port = (int)mydbinit.mysociete.emailport;
                Config.EmailSettings.UserName = mydbinit.mysociete.emailusername;
                Config.EmailSettings.Password = mydbinit.mysociete.emailpassword;
                Config.EmailSettings.EnableSSL = true;
            }

            // Reads without change tracking and takes the first record whose libelle matches. With
            // duplicate libelle values and no ordering, which one is returned is not fixed. If
            // nothing matches, the method returns without any message or preview.
            var mymasterredport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == mylibelle).FirstOrDefault();
            if (mymasterredport == null)
            {
                return;
            }
           
            // The merged path only prepares pages. It neither shows nor prints, and it applies no
            // printer, email settings, or modeprint 2 prompt. Displaying the accumulated result is
            // left to whoever holds MergedReport.
            if (ismultiple)
            {
                // MergedReport must already hold a Report here. While it is null this line throws,
                // and the outer catch displays the message.
                MergedReport.RegisterData(new List<MyMasterObjectSource>() { myobj }, "MasterreportDB");
                MergedReport.LoadFromString(mymasterredport.texteformat);
                if (mymasterredport.arriereplan)
                {
                    if (mydbinit.modeprint == 0)
                    {
                        var page = MergedReport.FindObject("Page1") as FastReport.ReportPage;
                        var watermark = new FastReport.Watermark();
                        watermark.Enabled = true;
                        var image = mydbinit.mysociete.imageback;
                        try
                        {
                            var ms = new MemoryStream(image);
                            watermark.Image = System.Drawing.Image.FromStream(ms);
                        }
                        catch (Exception ex)
                        {

                        }
                        watermark.ImageSize = WatermarkImageSize.Stretch;
                        page.Watermark = watermark;
                    }
                }
                // Prepare(true) appends the newly generated pages to those already prepared.
                // Repeated calls therefore stack one document after another in the same report.
                MergedReport.Prepare(true);
            }
            else
            {
                // Standalone path. A fresh Report is built per call, so nothing carries over
                // between calls except the global Config.
                var listsource = new List<MyMasterObjectSource>();
                listsource.Add(myobj);
                reportxtra.RegisterData(listsource, "MasterreportDB");
                reportxtra.LoadFromString(mymasterredport.texteformat);

                if (mymasterredport.arriereplan)
                {
                    if (mydbinit.modeprint == 0)
                    {
                        var page = reportxtra.FindObject("Page1") as FastReport.ReportPage;
                        var watermark = new FastReport.Watermark();
                        watermark.Enabled = true;
                        var image = mydbinit.mysociete.imageback;
                        try
                        {
                            var ms = new MemoryStream(image);
                            watermark.Image = System.Drawing.Image.FromStream(ms);
                        }
                        catch (Exception ex)
                        {

                        }
                        watermark.ImageSize = WatermarkImageSize.Stretch;
                        page.Watermark = watermark;
                    }
                    else if (mydbinit.modeprint == 2)
                    {
                        MessageBoxResult messageboxresult = DXMessageBox.Show("Information", "Voulez Vous Imprimer Avec Entete? ", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (messageboxresult == MessageBoxResult.Yes)
                        {
                            var page = reportxtra.FindObject("Page1") as FastReport.ReportPage;
                            var watermark = new FastReport.Watermark();
                            watermark.Enabled = true;
                            var image = mydbinit.mysociete.imageback;
                            try
                            {
                                var ms = new MemoryStream(image);
                                watermark.Image = System.Drawing.Image.FromStream(ms);
                            }
                            catch (Exception ex)
                            {

                            }
                            watermark.ImageSize = WatermarkImageSize.Stretch;
                            page.Watermark = watermark;
                        }
                    }
                }

                // Only the first extra argument is used, converted with ToString. It sets the
                // printer the preview's print button will target. If that first element is null,
                // ToString throws and the catch shows the error.
                if (myprintdevice != null && myprintdevice.Length > 0)
                {
                    reportxtra.PrintSettings.Printer = myprintdevice[0].ToString();
                }
                if (!string.IsNullOrEmpty(myobj.paramsemail))
                {
                    reportxtra.EmailSettings.Recipients = new string[] { myobj.paramsemail };
                }

                if (!string.IsNullOrEmpty(myobj.paramsemailsubject))
                {
                    reportxtra.EmailSettings.Subject = myobj.paramsemailsubject;
                }

                // The preview form is created only once the report is fully configured. Show and
                // ShowDialog then run in that order so the control has content before the modal
                // form appears.
                var mypreview = new CustomPreview();
                reportxtra.Preview = mypreview.previewcontrol;
                reportxtra.Show();
                mypreview.ShowDialog();

                // Runs only after the preview form has been closed, because ShowDialog blocks
                // until then.
                App.ClearMemoire();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
    }

    /// <summary>
    /// Same lookup, watermark, printer and email steps as the non-merged branch of the overload
    /// above. It is used when the arguments after libelle are printer values rather than a bool.
    /// </summary>
    public static void ShowReport(MyMasterObjectSource myobj, string mylibelle,  params object[] myprintdevice)
    {
        try
        {
            FastReport.Utils.Config.ReportSettings.ShowProgress = true;
            FastReport.Report reportxtra = new FastReport.Report();
            if (!string.IsNullOrEmpty(mydbinit.mysociete.emailadresse))
            {
                Config.EmailSettings.Address = mydbinit.mysociete.emailadresse;
                Config.EmailSettings.Name = mydbinit.mysociete.emailname;
                Config.EmailSettings.Host = mydbinit.mysociete.emailhost;
                Config.EmailSettings.Port = (int)mydbinit.mysociete.emailport;
                Config.EmailSettings.UserName = mydbinit.mysociete.emailusername;
                Config.EmailSettings.Password = mydbinit.mysociete.emailpassword;
                Config.EmailSettings.EnableSSL = true;
            }

            // No ordering is applied, so with several templates sharing a libelle the one chosen
            // is not fixed. A missing template ends the call silently.
            var mymasterredport = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == mylibelle).FirstOrDefault();
            if (mymasterredport == null)
            {
                return;
            }

            var listsource = new List<MyMasterObjectSource>();
            listsource.Add(myobj);
            reportxtra.RegisterData(listsource, "MasterreportDB");
            reportxtra.LoadFromString(mymasterredport.texteformat);

            if (mymasterredport.arriereplan)
            {
                if (mydbinit.modeprint == 0)
                {
                    var page = reportxtra.FindObject("Page1") as FastReport.ReportPage;
                    var watermark = new FastReport.Watermark();
                    watermark.Enabled = true;
                    var image = mydbinit.mysociete.imageback;
                    try
                    {
                        var ms = new MemoryStream(image);
                        watermark.Image = System.Drawing.Image.FromStream(ms);
                    }
                    catch (Exception ex)
                    {

                    }
                    watermark.ImageSize = WatermarkImageSize.Stretch;
                    page.Watermark = watermark;
                }
                else if (mydbinit.modeprint == 2)
                {
                    MessageBoxResult messageboxresult = DXMessageBox.Show("Information", "Voulez Vous Imprimer Avec Entete? ", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (messageboxresult == MessageBoxResult.Yes)
                    {
                        var page = reportxtra.FindObject("Page1") as FastReport.ReportPage;
                        var watermark = new FastReport.Watermark();
                        watermark.Enabled = true;
                        var image = mydbinit.mysociete.imageback;
                        try
                        {
                            var ms = new MemoryStream(image);
                            watermark.Image = System.Drawing.Image.FromStream(ms);
                        }
                        catch (Exception ex)
                        {

                        }
                        watermark.ImageSize = WatermarkImageSize.Stretch;
                        page.Watermark = watermark;
                    }
                }
            }
            // An empty params array leaves FastReport's default printer in place. Otherwise, for
            // example, passing "Printer A" targets that printer for printing from the preview.
            if (myprintdevice != null && myprintdevice.Length > 0)
            {
                reportxtra.PrintSettings.Printer = myprintdevice[0].ToString();
            }
            if (!string.IsNullOrEmpty(myobj.paramsemail))
            {
                reportxtra.EmailSettings.Recipients = new string[] { myobj.paramsemail };
            }

            if (!string.IsNullOrEmpty(myobj.paramsemailsubject))
            {
                reportxtra.EmailSettings.Subject = myobj.paramsemailsubject;
            }

            var mypreview = new CustomPreview();
            reportxtra.Preview = mypreview.previewcontrol;
            reportxtra.Show();
            mypreview.ShowDialog();

            // Called after the modal preview returns, so it never runs while the preview is still
            // open.
            App.ClearMemoire();
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
    }

    /// <summary>
    /// Static, so the list is shared by every caller for the application's lifetime. It starts as
    /// null until assigned.
    /// </summary>
    private static List<masterreport> _mymasterreports = null;

    /// <summary>
    /// Template names kept statically per document kind. Each starts as an empty string.
    /// </summary>
    private static string _mynameetatcfacture = "";
    private static string _mynameetatcfacturegroupe = "";
    private static string _mynameetatbonsortie = "";
    private static string _mynameetatcbl = "";
    private static string _mynameetatcblsansprix = "";
    private static string _mynameetatcbrsansprix = "";
    private static string _mynameetatcdevis = "";
    private static string _mynameetatccommande = "";
    private static string _mynameetatcavoir = "";
    private static string _mynameetatcticket = "";
    private static string _mynameetatcticketsansprix = "";
    private static string _mynameetatcbr = "";
    private static string _mynameetatfdevis = "";
    private static string _mynameetatfcommande = "";
    private static string _mynameetatfbl = "";
    private static string _mynameetatffacture = "";
    private static string _mynameetatfavoir = "";
    private static string _mynameetatfbr = "";
    /// <summary>
    /// masterreport records kept statically per document kind, shared application-wide. Each is
    /// null until assigned.
    /// </summary>
    static masterreport _myetatcfacturegroupe = null;
    static masterreport _myetatcfacture = null;
    private static masterreport _myetatcbl = null;
    private static masterreport _myetatcblsansprix = null;
    private static masterreport _myetatcdevis = null;
    private static masterreport _myetatccommande = null;
    private static masterreport _myetatcavoir = null;
    private static masterreport _myetatcticket = null;
    private static masterreport _myetatcticketsansprix = null;
    private static masterreport _myetatcbr = null;
    private static masterreport _myetatcbrsansprix = null;
    private static masterreport _myetatfbr = null;
    private static masterreport _myetatfavoir = null;
    private static masterreport _myetatfbl = null;
    private static masterreport _myetatffacture = null;
    private static masterreport _myetatfdevis = null;
    private static masterreport _myetatfcommande = null;

   
    /// <summary>
    /// Hands an untracked stocks query to stock.GetstockInfo2. Any exception from that call is
    /// caught, so the method still returns the local retour.
    /// </summary>
    public static decimal Getstock(long produitid, int siteid)
    {
        decimal retour = 0;

        try
        {
            stock.GetstockInfo2(mycontext.stocks.AsNoTracking());
        }
        catch (Exception ex)
        {
        }
        return retour;
    }

    public static long getccommandeid(int year)
    {
        return 0;
    }

    /// <summary>
    /// Shared target for the ismultiple path of ShowReport. Its prepared pages accumulate across
    /// calls for as long as the same Report instance is kept here.
    /// </summary>
    static Report MergedReport = null;
}
